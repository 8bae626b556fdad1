/*
 * Builds a 2D side-view terrain from a polyline. A generator fills LevelPoints and
 * AllowedSpawnPlace. CreateMesh turns the points into a grass strip with rounded corners, plus a
 * filled ground polygon that also becomes the collider. CreateGroundObjects scatters pooled
 * decorative sprites below the surface, and PositionPlayers snaps two spawn points onto the
 * platforms. GenerateLevel runs these steps in that order, since each later step reads what an
 * earlier one set. Most tunable numbers are read through Landscape() under a string key, with the
 * inspector field passed alongside, so a match configuration can reshape the layout.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
public class Level : MonoBehaviour {
	protected BattleMatchLandscape _battleMatchLandscape;
	/// <summary>
	/// Resolves the landscape lazily and caches it. It uses the match configuration's landscape
	/// when a GameManager exists, otherwise a freshly constructed BattleMatchLandscape, so the
	/// component still works in a scene without a game manager.
	/// </summary>
	public BattleMatchLandscape Landscape() {
		if (_battleMatchLandscape == null) {			
			if (GameManager.InstanceCreated) {
				_battleMatchLandscape = GameManager.Instance.MatchConfig.Landscape;
			} else {
				_battleMatchLandscape = new BattleMatchLandscape();
			}
		}
		return _battleMatchLandscape;
	}
	
[Header("Size")]

	public float Width;
	public float GetWidth() { 
		// Generation code reads size only through these accessors, never the raw fields, so
		// whatever GetFloat returns for the key is what shapes the level.
		return Landscape().GetFloat("Width", Width);
	}
	public float Height;
	public float GetHeight() { 
		return Landscape().GetFloat("Height", Height);
	}
	/// <summary>
	/// Added on top of Height in LevelRect only; CameraRect uses AdditionalY instead.
	/// </summary>
	public float AdditionalHeight = 15f;
	public float GetAdditionalHeight() { 
		return Landscape().GetFloat("AdditionalHeight", AdditionalHeight);
	}
	[Header("Camera")]
	public float OffsetY = -2.0f;
	public float AdditionalY = 2.0f;
	[Header("Effects and Sounds")]
	public GameObject HitEffect;
	public GameObject StickEffect;
	public AudioClip[] HitSound;
	public AudioClip[] StickSound;
	[Header("Generation Parameters")]
	public int RandomSeed;
	[Space]
	[MinMaxSlider(0.1f, 50f)]
	public Vector2 PlatformWidth;
	[Range(0, 50)]
	public float PlatformHeight;
	[Range(0, 50)]
	public float MinPlatformHeight;
	[Range(0.1f, 2.0f)]
	public float CornerRadius = 0.1f;
	[Range(1, 25)]
	public int CornerPoints = 5;
	[Space]
	[MinMaxSlider(0.0f, 2.5f)]
	public Vector2 SlopeAngle;
	[Space]
	[Range(0.1f, 20f)]
	public float GrassWidth = 0.1f;
	[Range(-2,2)]
	public float GrassOffset;
	[Range(0.1f, 10)]
	public float GroundTextureScale;
	[Range(0.1f, 10)]
	public float GrassTextureScale;
	
	[Space]
	
	[MinMaxSlider(0.1f, 50f)]
	public Vector2 PlayersDistance;
	
	[Range(0.1f, 2)]
	public float PlayerDistanceFromCorner;
	
	
	public Sprite[] GroundParts;
	
	[Range(0.1f, 2f)]
	public float GroundPartsScale = 1f;
	public float GroundPartsSize = 10.0f;
	public float GroundPartsVerticalOffset = 1.5f;
	public float GroundPartsVerticalBottomOffset = 1.5f;
	[Range(1, 100)]
	public float GroundPartsPercent = 60;
	[Range(0, 1)]
	public float GroundPartsGridOffset = 0.25f;
	
	/// <summary>
	/// Jittered grid positions computed by CreateGroundObjects, kept so the selected-object gizmos
	/// can draw them.
	/// </summary>
	List<Vector3> _ground_possible_locations;
	
	/// <summary>
	/// Parent of the pooled GroundPart sprites; set by GenerateLevel before CreateGroundObjects
	/// uses it.
	/// </summary>
	GameObject _groundPartsContainer;
	
	[HideInInspector]
	public List<SpawnPlace> AllowedSpawnPlace;//susceptible to players  generation
	//тут автоматически инициализуются переменные разными генераторами
	[HideInInspector]
	public List<Vector3> PlayersPositions;
	
	[HideInInspector]
	public GameObject LevelContainer;
	[HideInInspector]
	public MeshFilter MeshFilter;
	[HideInInspector]
	public List<Vector3> LevelPoints;
	[HideInInspector]
	public Rect LevelRect;
	[HideInInspector]
	public Rect CameraRect;
	public GameObject[] Backgrounds;
	// Use this for initialization
	protected void Start() {
		// LevelRect is Width wide, centred on this transform, and rises from -Height/2 by Height
		// plus AdditionalHeight; e.g. Width 40, Height 20 and extra 15 at the origin give x
		// -20..20, y -10..25.
		LevelRect = new Rect(transform.position.x - GetWidth() / 2, transform.position.y - GetHeight() / 2f, GetWidth(), GetHeight() + GetAdditionalHeight());
        CameraRect = new Rect(transform.position.x - GetWidth() / 2, transform.position.y - GetHeight() / 2f + OffsetY, GetWidth(), GetHeight() + AdditionalY);
        // Backgrounds are only turned off here, never back on, when the stored BGEnabled
        // preference is false (its default here is true).
        if (!CustomPlayerPrefs.GetBool("BGEnabled", true) && Backgrounds.Length > 0) {
			for (int i = 0; i < Backgrounds.Length; i++) {
				Backgrounds[i].SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Linear interpolation along LevelPoints: finds the segment whose ends strictly bracket p.x
	/// and returns p with y on that segment; e.g. points (0,0) and (2,4) with p.x 1 give y 2.
	/// Outside the polyline, or exactly at a vertex x, p comes back unchanged.
	/// </summary>
	public Vector3 GetPointOnLevel(Vector3 p) {
		for(int i = 0; i < LevelPoints.Count - 1; ++i) {
			Vector3 p_1 = LevelPoints[i];
			Vector3 p_2 = LevelPoints[i+1];
			if (p_1.x < p.x && p_2.x > p.x) {
				return new Vector3(p.x, p_1.y + (p.x - p_1.x) / (p_2.x - p_1.x) * (p_2.y - p_1.y), p.z);
			}
		}
		return p;
	}
	
	/// <summary>
	/// Reuses the assigned container, else a scene object named _LevelContainer, else creates one,
	/// so repeated calls don't make duplicates.
	/// </summary>
	private void CreateOrFindLevelContainer() {
		if(LevelContainer != null)
			return;
		LevelContainer = GameObject.Find("_LevelContainer");
		if(LevelContainer == null) {
			LevelContainer = new GameObject();
			LevelContainer.name = "_LevelContainer";
		}
	}
	
	/// <summary>
	/// Green shows the level bounds, yellow the camera bounds; red spheres sit half a unit above
	/// each player position, with yellow boxes for spawn spans and wire spheres for candidate
	/// ground-part spots.
	/// </summary>
	private void OnDrawGizmosSelected() {
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(LevelRect.center, new Vector3(LevelRect.width, LevelRect.height, 1));
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(CameraRect.center, new Vector3(CameraRect.width, CameraRect.height, 1));
		if(PlayersPositions != null) {
			Gizmos.color = Color.red;
			foreach(Vector3 p in PlayersPositions) {
				Gizmos.DrawSphere(p + new Vector3(0, 0.5f,0f), 0.4f);
			}
		}
		
		if(AllowedSpawnPlace != null) {
			Gizmos.color = Color.yellow;
			foreach(SpawnPlace s in AllowedSpawnPlace) {
				Gizmos.DrawWireCube((s.Start + s.End) / 2.0f, new Vector3(s.End.x - s.Start.x, 1, 1));
			}
		}
		
		if(_ground_possible_locations != null) {
			Gizmos.color = Color.yellow;
			foreach(Vector3 p in _ground_possible_locations) {
				Gizmos.DrawWireSphere(p, 1.0f);
			}
		}
		
	}
	
	//Процедурно генерируемый случай
	private List<Vector3> GenerateSimpleLevel(
		int seed, 
	    float corner_radius, 
	    float min_height, 
	    float max_height, 
		Vector2 platform_width,
		Vector2 slope_angle) {
		// Walks left to right emitting two points per platform: its right end, then the next
		// platform's left end after a slope. Each platform also yields a SpawnPlace inset by
		// PlayerDistanceFromCorner at both ends.
		List<Vector3> list = new List<Vector3>();
		AllowedSpawnPlace = new List<SpawnPlace>();
		// Seeds UnityEngine.Random from the landscape's RandomSeed; the Random draws made
		// afterwards in GenerateLevel continue from this seeded state.
		UnityEngine.Random.InitState(Landscape().GetInt("RandomSeed", RandomSeed));
		float playerDist = Landscape().GetFloat("PlayerDistanceFromCorner", PlayerDistanceFromCorner);
		// Starts past the left edge by 2*corner_radius + max_height/2; e.g. Width 40, radius 0.5
		// and max_height 5 give x -23.5.
		float current_x = (-GetWidth()/2) - 2 * corner_radius - max_height / 2;
		// Random.Range with int arguments excludes the upper bound, so the first level index is 0
		// or 1. Each level sits max_height above the previous, starting min_height above
		// -Height/2.
		float current_y = ((UnityEngine.Random.Range(0, 2)) * max_height - (GetHeight()/2f)) + min_height;
		float last_y = current_y;
		int last_ver = 0;
		int current_ver = 0;
		list.Add(new Vector3(current_x,  current_y, transform.position.z));
		while (current_x < GetWidth()/2)
		{
			// Clamped up so a platform is never narrower than one corner radius.
			float current_width = Mathf.Max(corner_radius, UnityEngine.Random.Range(platform_width.x, platform_width.y));
			AllowedSpawnPlace.Add(new SpawnPlace(){Start = new Vector3(current_x + playerDist, current_y, 0), End = new Vector3(current_x + current_width - playerDist,  current_y, 0)});
			current_x += current_width;
			list.Add(new Vector3(current_x, current_y, transform.position.z));
			last_y = current_y;
			// The new level index is bumped by one when it equals the last, so consecutive
			// platforms always differ in height. Indices stay in 0..2: a last of 1 and a draw of 1
			// give 2.
			current_ver = UnityEngine.Random.Range(0, 2);
			if(current_ver == last_ver) {
				current_ver+=1;
				if(current_ver > 2)
					current_ver = 0;
			}
			last_ver = current_ver;
			current_y = (current_ver) * max_height - (GetHeight()/2f) + min_height;
			// Keeps each step at least 2*corner_radius so two rounded corners fit; Mathf.Sign(0)
			// is 1, so a zero step is pushed upward.
			if(Mathf.Abs((current_y - last_y)) < (2 * corner_radius)) {
				current_y = last_y + 2 * corner_radius * Mathf.Sign(current_y - last_y);
			}
			// The slope run is the height change times a random factor from slope_angle; e.g. a
			// 5-unit drop with factor 0.5 advances x by 2.5.
			current_x += Mathf.Abs(last_y - current_y) * UnityEngine.Random.Range(slope_angle.x, slope_angle.y);
			list.Add(new Vector3(current_x, current_y, transform.position.z));
		}
		
		// Once x passes Width/2, extends the last platform by corner_radius + max_height/2 so the
		// terrain runs past the right edge; this tail gets no spawn place.
		current_x += corner_radius + max_height / 2;
		list.Add(new Vector3(current_x, current_y, transform.position.z));
		
		return list;
	}
	private List<Vector3> GenerateTutorialLevel(float min_height) {
		List<Vector3> list = new List<Vector3>();
		AllowedSpawnPlace = new List<SpawnPlace>();
		UnityEngine.Random.InitState(Landscape().GetInt("RandomSeed", RandomSeed));
		// One flat segment 2 units past each edge at min_height above the bottom, with one spawn
		// span inset 10 units from each end; e.g. Width 40 gives points at x -22 and 22 and span
		// -12..12.
		float current_x = (-GetWidth()/2) - 2f;
		float end_x = (GetWidth()/2) + 2f;
		float current_y = (-GetHeight()/2f) + min_height;
		list.Add(new Vector3(current_x,  current_y, transform.position.z));
		AllowedSpawnPlace.Add(new SpawnPlace(){Start = new Vector3(current_x + 10f, current_y, 0), End = new Vector3(end_x - 10f,  current_y, 0)});
		list.Add(new Vector3(end_x,  current_y, transform.position.z));
		return list;
		
	}
	
	
	protected Mesh _mesh;
	/// <summary>
	/// Builds a two-submesh mesh from LevelPoints, reusing and clearing the same Mesh between
	/// generations. Submesh 0 is a grass strip of vertex pairs (top v=1, bottom v=0) following the
	/// rounded outline. Submesh 1 is the ground polygon below it, reaching down to Height/2 + 5
	/// below centre; it is triangulated by Triangulator and also used as the PolygonCollider2D
	/// path.
	/// </summary>
	void CreateMesh() {
		// Overwrites the field itself, so later reads of CornerRadius on this component see the
		// landscape's number.
		CornerRadius = Landscape().GetFloat("CornerRadius", CornerRadius);
		// Ground fill sits at z -8 and grass at z -9, with grass also shifted vertically by
		// GrassOffset.
		Vector3 NormalOffset = new Vector3(0, 0, -8);
		Vector3 GrassOffsetV =new Vector3(0, GrassOffset, -9);
		List<Vector3> _points = new List<Vector3>();
		List<int> _triangles = new List<int>();
		List<Vector2> _uv = new List<Vector2>();
		//Proj
		List<Vector3> _points_proj = new List<Vector3>();
		List<Vector2> _uv_proj = new List<Vector2>();
		if(_mesh == null) {
			_mesh = new Mesh();
		} else {
			_mesh.Clear();
		}
		
		_mesh.subMeshCount = 2;
		Vector3 last_point;
		last_point = new Vector3();
		
		float _grass_width = GrassWidth;
		//последняя точка
		float length = 0f;
		_points.Add(LevelPoints[0] + GrassOffsetV);
		last_point = LevelPoints[0];
		_uv.Add(new Vector2(length, 1));
		_points.Add(LevelPoints[0] + GrassOffsetV + new Vector3(0, - _grass_width, 0));
		_uv.Add(new Vector2(length, 0));
		
		//Проекция
		_points_proj.Add(LevelPoints[0] + NormalOffset);
		_uv_proj.Add(new Vector2(LevelPoints[0].x, LevelPoints[0].y));
		
		//точки внутри
		for(int i = 1; i < LevelPoints.Count - 1; ++i) {
			Vector3 p0 = LevelPoints[i];
			Vector3 p1 = LevelPoints[i - 1];
			Vector3 p2 = LevelPoints[i + 1];
			
			// q is the unit bisector pointing away from both neighbours. The arc centre lies along
			// -q at d = sqrt(r² + t²), where t = r / tan(half the interior angle) is how far the
			// tangent points d0 and d1 sit from p0.
			Vector3 q = ((p0 - p1).normalized + (p0 - p2).normalized).normalized;
			
			float ang = Mathf.Deg2Rad * (Vector3.Angle(p1 - p0, p2 - p0));
			float angle = Mathf.Atan2(((p1 - p0).x), ((p1 - p0).y)) - Mathf.Atan2(((p2 - p0).x), ((p2 - p0).y));
			// sign sets the sweep direction from d0 by s radians. A peak at (0,0) with neighbours
			// (-1,-1) and (1,-1) gives +1; a valley with neighbours (-1,1) and (1,1) gives -1.
			float sign = (-angle > Mathf.PI) ? 1 : -1;
			float tan_width = (CornerRadius / Mathf.Tan(ang / 2f));
			float d = Mathf.Sqrt(CornerRadius * CornerRadius + tan_width * tan_width);
			Vector3 d0 = p0 - (p0 - p1).normalized * tan_width;
			Vector3 d1 = p0 - (p0 - p2).normalized * tan_width;
			Vector3 center = p0 - (q.normalized) * d;
			float a = Mathf.Atan2((d0 - center).x, (d0 - center).y);
			float s = Mathf.Deg2Rad *(Vector3.Angle(d0 - center, d1 - center));
			for (int j = 0; j <= CornerPoints; ++j) {
				
				float angg = a + (((float)j) / ((float)CornerPoints)) * s * sign;
				_points.Add(GrassOffsetV + center + new Vector3(CornerRadius * Mathf.Sin(angg), CornerRadius * Mathf.Cos(angg), 0f));
				length += (_points[_points.Count - 1] - last_point).magnitude;
				last_point = _points[_points.Count - 1];
				_uv.Add(new Vector2(length, 1));
				//projection
				_uv_proj.Add(new Vector2(_points[_points.Count - 1].x, _points[_points.Count - 1].y));
				// The ground outline takes the same arc samples with the grass offset removed, so
				// the fill and collider follow the rounded surface.
				_points_proj.Add(_points[_points.Count - 1] - GrassOffsetV + NormalOffset);
				if(sign > 0) {
					// On a peak the grass bottom edge lies toward the arc centre at radius r -
					// GrassWidth. When the grass is at least as wide as the radius, that ring
					// would collapse, so each bottom vertex goes to one point on the bisector,
					// GrassWidth*d/r from p0.
					if (GrassWidth < CornerRadius) {
						_points.Add(GrassOffsetV + center + new Vector3((CornerRadius - _grass_width) * Mathf.Sin(angg), (CornerRadius  - _grass_width) * Mathf.Cos(angg), 0f));
						_uv.Add(new Vector2(length, 0));
					} else {
						_points.Add(GrassOffsetV + p0 - (GrassWidth * d / CornerRadius) * (q));
						_uv.Add(new Vector2(length, 0));
					}
				} else {
					// In a valley the centre is above the surface, so the bottom edge uses the
					// larger radius r + GrassWidth.
					_points.Add(GrassOffsetV + center + new Vector3((CornerRadius  + _grass_width) * Mathf.Sin(angg), (CornerRadius + _grass_width) * Mathf.Cos(angg), 0f));
					_uv.Add(new Vector2(length, 0));
				}
			}
		}
		
		last_point = _points[_points.Count - 1];
		_points.Add((LevelPoints[LevelPoints.Count - 1] + GrassOffsetV));
		length += (_points[_points.Count - 1] - last_point).magnitude;
		_uv.Add(new Vector2(length, 1));
		//точка + направление + длинна травы
		float ang2 = (0.5f * Mathf.PI + Mathf.Atan2(((LevelPoints[LevelPoints.Count - 1] - LevelPoints[LevelPoints.Count - 2])).x, ((LevelPoints[LevelPoints.Count - 1] - LevelPoints[LevelPoints.Count - 2])).y));
		_points.Add((LevelPoints[LevelPoints.Count - 1] + new Vector3(_grass_width * Mathf.Sin(ang2), _grass_width * Mathf.Cos(ang2), 0f) + GrassOffsetV));
		_uv.Add(new Vector2(length, 0));
		// Stitches each consecutive pair of vertex pairs into a quad of two triangles; the vertex
		// count stays even because top and bottom are always added together.
		for(int i = 0; i < _points.Count - 2; i+=2)
		{
			_triangles.Add(i);
			_triangles.Add(i + 2);
			_triangles.Add(i + 1);
			
			_triangles.Add(i + 1);
			_triangles.Add(i + 2);
			_triangles.Add(i + 3);
		}
		//проекция
		_points_proj.Add(new Vector3(LevelPoints[LevelPoints.Count - 1].x, LevelPoints[LevelPoints.Count - 1].y, transform.position.z) + NormalOffset);
		_uv_proj.Add(new Vector2(LevelPoints[LevelPoints.Count - 1].x, LevelPoints[LevelPoints.Count - 1].y));
		
		_points_proj.Add(new Vector3(LevelPoints[LevelPoints.Count - 1].x, (-GetHeight()/2) - 5f, transform.position.z) + NormalOffset);
		_uv_proj.Add(new Vector2(LevelPoints[LevelPoints.Count - 1].x, (-GetHeight()/2) - 5f));
		
		_points_proj.Add(new Vector3(LevelPoints[0].x, (-GetHeight()/2) - 5f, transform.position.z) + NormalOffset);
		_uv_proj.Add(new Vector2(LevelPoints[0].x, (-GetHeight()/2) - 5f));
		int[] indices = new Triangulator(_points_proj).Triangulate();
		
		for(int i = 0; i < _uv.Count; ++i) {		
			// Scales grass UVs while keeping the top edge at v = 1; e.g. GrassTextureScale 2 maps
			// bottom v 0 to 0.5.
			_uv[i] = new Vector2(_uv[i].x / GrassTextureScale, (_uv[i].y - 1) / GrassTextureScale + 1);
		}
		for(int i = 0; i < _uv_proj.Count; ++i) {
			// Ground UVs are world x/y divided by GroundTextureScale, a planar projection
			// independent of the outline.
			_uv_proj[i] = _uv_proj[i] / GroundTextureScale;
		}
		// Ground vertices are appended after the grass ones, so the triangulated indices are
		// shifted by the grass vertex count.
		int main_length = _points.Count;
		_points.AddRange(_points_proj);
		_uv.AddRange(_uv_proj);
		for(int i = 0; i < indices.Length; ++i) {
			indices[i] = indices[i] + main_length;
		}
		
		_mesh.SetVertices (_points);
       	_mesh.SetUVs (0, _uv);
		_mesh.SetIndices(_triangles.ToArray(), MeshTopology.Triangles, 0);
		_mesh.SetIndices(indices, MeshTopology.Triangles, 1);
        _mesh.RecalculateNormals();
        _mesh.RecalculateBounds();
		
		MeshFilter.mesh = _mesh;	
		Vector2[] vertices = new Vector2[_points_proj.Count];
		for (int i = 0; i < _points_proj.Count; ++i) {
			vertices[i] = new Vector2(_points_proj[i].x, _points_proj[i].y);
		}
		// Reuses the ground outline in 2D as the collider path; this needs a PolygonCollider2D
		// already on the object, since none is added here.
		GetComponent<PolygonCollider2D>().SetPath(0, vertices);
	}
	
	/// <summary>
	/// Places a column every GroundPartsSize*GroundPartsScale across the width, with rows from the
	/// bottom up to the surface, each spot jittered. It then fills a share of those spots from a
	/// reusable pool of SpriteRenderer children.
	/// </summary>
	protected void CreateGroundObjects()
	{
		_ground_possible_locations = new List<Vector3>();
		
		float scale = GroundPartsSize * GroundPartsScale;
		
		// The column count rounds (Width + scale)/scale; e.g. Width 40 and scale 10 give 5 columns
		// at x -20, -10, 0, 10, 20.
		for(int i = 0; i < Mathf.RoundToInt((GetWidth() + scale) / scale); ++i) {
			// Probes the surface at the column's x (the y of 100 is replaced when a segment covers
			// x); the height above the bottom edge decides how many rows fit.
			float maxHeight = GetPointOnLevel(new Vector3(i * scale - GetWidth() / 2, 100f , 0)).y + (GetHeight() / 2);
			for(int j = 0; j < Mathf.RoundToInt(maxHeight / scale); ++j) {
				_ground_possible_locations.Add(new Vector3(i * scale - GetWidth() / 2, j * scale - GetHeight() / 2, 0) + UnityEngine.Random.insideUnitSphere * scale * GroundPartsGridOffset);
			}
		}
		
		// Grows the child pool only when there are more spots than children; existing children,
		// deactivated in GenerateLevel, are reused.
		if(_groundPartsContainer.transform.childCount < (_ground_possible_locations.Count)) {
			int length = _ground_possible_locations.Count - _groundPartsContainer.transform.childCount;
			for(int i = 0; i <= length; ++i) {
				GameObject g = new GameObject("GroundPart");
				g.transform.SetParent(_groundPartsContainer.transform);
				g.AddComponent<SpriteRenderer>();
				g.SetActive(false);
			}
		}
		
		_ground_possible_locations.Shuffle();
		
		// Activates floor(count * GroundPartsPercent / 100) children, e.g. 12 for 20 spots at 60.
		// Each takes a random GroundParts sprite and the next spot in the shuffled list, keeping
		// the container's z.
		for(int i = 0; i < Mathf.FloorToInt((_ground_possible_locations.Count * GroundPartsPercent) / 100f); ++i) {
			GameObject g = _groundPartsContainer.transform.GetChild(i).gameObject;
			g.SetActive(true);
			g.GetComponent<SpriteRenderer>().sprite = GroundParts[UnityEngine.Random.Range(0, GroundParts.Length)];
			g.transform.localScale = new Vector3(GroundPartsScale, GroundPartsScale, GroundPartsScale);
			g.transform.position = new Vector3(_ground_possible_locations[i].x, _ground_possible_locations[i].y, _groundPartsContainer.transform.position.z);
		}
		
	}
	
	/// <summary>
	/// Places two players dist apart around x 0, with dist drawn from the landscape's min/max
	/// distance, then moves each onto a spawn span. AllowedSpawnPlace must be non-empty.
	/// </summary>
	protected void PositionPlayers() {
		Vector2 v = new Vector2(Landscape().GetFloat("PlayersMinDistance", PlayersDistance.x), Landscape().GetFloat("PlayersMaxDistance", PlayersDistance.y));
		PlayersPositions = new List<Vector3>();
		float dist = UnityEngine.Random.Range(v.x, v.y);
		PlayersPositions.Add(new Vector3(-dist / 2, 0f, 0f));
		PlayersPositions.Add(new Vector3(+dist / 2, 0f, 0f));
		
		for(int i = 0; i < PlayersPositions.Count; ++i) {
			Vector3 point = PlayersPositions[i];
			SpawnPlace sp = AllowedSpawnPlace[0];
			// Keeps the span whose nearer endpoint is closest to the point's x.
			foreach(SpawnPlace p in AllowedSpawnPlace) {
				float x = Mathf.Min(Mathf.Abs(p.Start.x - point.x), Mathf.Abs(p.End.x - point.x));
				float y = Mathf.Min(Mathf.Abs(sp.Start.x - point.x), Mathf.Abs(sp.End.x - point.x));
				if(x < y)
					sp = p;
			}
			
			// Inside the span the point keeps its x; otherwise it is clamped to the nearer end.
			// Either way y becomes the span's height; e.g. point -5 and span -8..-2 at y -3 give
			// (-5, -3).
			if(point.x > sp.Start.x && point.x < sp.End.x) {
				PlayersPositions[i] = new Vector3(point.x, sp.Start.y, 0);
			} else {
				float x = Mathf.Abs(point.x - sp.Start.x) < Mathf.Abs(point.x - sp.End.x) ? sp.Start.x : sp.End.x;
				PlayersPositions[i] = new Vector3(x, sp.Start.y, 0);
			}
		}
	}
	
	/// <summary>
	/// Editor context-menu entries; both route to GenerateLevel.
	/// </summary>
	[ContextMenu("Generate Simple Level")]
	public void GenerateSimpleLevel() {
		GenerateLevel();
	}
	[ContextMenu("Generate Tutorial Level")]
	public void GenerateTutorialLevel() {
		GenerateLevel(true);
	}
	
	/// <summary>
	/// Every call rebuilds the rects, mesh, ground parts and player positions from scratch, whether
	/// run from the editor context menu or at runtime.
	/// </summary>
	public void GenerateLevel(bool isTutorial = false) {
		// Looks up a root object named GroundsContainer, creating it at z -20 if absent, so
		// repeated generations share one pool.
		if(GameObject.Find("/GroundsContainer") != null) {
			_groundPartsContainer = GameObject.Find("/GroundsContainer").gameObject;
		} else {
			_groundPartsContainer = new GameObject("GroundsContainer");
			_groundPartsContainer.transform.position = new Vector3(0, 0, -20);
		}
		
		// Hides every pooled part first; CreateGroundObjects reactivates only the ones it uses.
		foreach(Transform g in _groundPartsContainer.transform) {
			g.gameObject.SetActive(false);
		}
		
		LevelRect = new Rect(transform.position.x - GetWidth() / 2, transform.position.y - GetHeight() / 2f, GetWidth(), GetHeight() + GetAdditionalHeight());
        CameraRect = new Rect(transform.position.x - GetWidth() / 2, transform.position.y - GetHeight() / 2f + OffsetY, GetWidth(), GetHeight() + AdditionalY);
		
		MeshFilter = GetComponent<MeshFilter>();
		if(MeshFilter == null) {
			MeshFilter = gameObject.AddComponent<MeshFilter>();
		}
		
		if(isTutorial) {
			LevelPoints = GenerateTutorialLevel(Landscape().GetFloat("MinPlatformHeight", MinPlatformHeight));
		} else {
			// These locals shadow the fields; the this. reads supply the inspector values passed
			// with each key.
			int RandomSeed = Landscape().GetInt("RandomSeed", this.RandomSeed);
			float CornerRadius = Landscape().GetFloat("CornerRadius", this.CornerRadius);
			float MinPlatformHeight = Landscape().GetFloat("MinPlatformHeight", this.MinPlatformHeight);
			float PlatformHeight = Landscape().GetFloat("PlatformHeight", this.PlatformHeight);
			Vector2 PlatformWidth = new Vector2(Landscape().GetFloat("PlatformWidthMin", this.PlatformWidth.x), Landscape().GetFloat("PlatformWidthMax", this.PlatformWidth.y));
			Vector2 SlopeAngle = new Vector2(Landscape().GetFloat("SlopeAngleMin", this.SlopeAngle.x), Landscape().GetFloat("SlopeAngleMax", this.SlopeAngle.y));
			LevelPoints = GenerateSimpleLevel(
				RandomSeed,
				CornerRadius,
				MinPlatformHeight,
				PlatformHeight,
				PlatformWidth,
				SlopeAngle);
		}
		
		
		CreateMesh();
		CreateGroundObjects();
		PositionPlayers();
	}
	
	void OnValidate() {
	}
	// Update is called once per frame
	void Update () {
		
	}
}
