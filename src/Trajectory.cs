/*
 * Draws a dotted aiming arc. Start creates PointCount hidden dots. SetValues stores the start and
 * Target, which is used as the initial velocity, then rebuilds the arc through UpdatePoints.
 * UpdatePoints places dots at evenly spaced times on a gravity parabola and stops at the first one
 * that touches the Level layer. Update advances MoveTimeOffset, so each later UpdatePoints call
 * shifts the dots along the arc.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trajectory : MonoBehaviour
{
	public Vector3 StartPosition;
	public Vector3 Target;

	public int PointCount = 10;
	public float PointTime = 0.05f;
	
	public GameObject PointPrefab;
	
	public List<Vector3> Points;
	
	public List<GameObject> TrajectoryPoints;
	public List<SpriteRenderer> TrajectorySprites;
	
	public float TimeOffset;
	
	public float MoveTimeOffset;
	public float TrajectoryMoveSpeed;
	
	public Color Color;

	private void Start()
	{
		// The lists are built here, so SetValues, Clear and UpdatePoints need Start to have run
		// first.
		TrajectoryPoints = new List<GameObject>();
		TrajectorySprites = new List<SpriteRenderer>();
		Points = new List<Vector3>();

		for (int i = 0; i < PointCount; i++)
		{
			GameObject point = Instantiate(PointPrefab, Vector3.zero, Quaternion.identity, transform);
			point.SetActive(false);

			TrajectoryPoints.Add(point);
			TrajectorySprites.Add(point.GetComponentInChildren<SpriteRenderer>(true));
		}
	}
	
	public void SetValues(Vector3 start, Vector3 target)
	{
		StartPosition = start;
		Target = target;
		
		UpdatePoints();
	}
	
	public void Clear()
	{
		Points = new List<Vector3>();

		for (int i = 0; i < PointCount; i++)
			TrajectoryPoints[i].SetActive(false);
	}
	
	private Vector3 get_arc_pos(float t, Vector3 start_pos, Vector3 target)
	{
		t += TimeOffset + MoveTimeOffset;
		
		// Ballistic motion under Physics2D gravity: x moves at target.x, and y follows target.y
		// times t plus half of gravity times t squared.
		float x = start_pos.x + target.x * t;
		float y = start_pos.y + target.y * t + 0.5f * Physics2D.gravity.y * t * t;
		
		return new Vector3(x, y, start_pos.z);
	}
	
	public void UpdatePoints()
	{
		Points = new List<Vector3>();

		for (int i = 0; i < PointCount; i++)
			TrajectoryPoints[i].SetActive(false);

		for (int i = 0; i < PointCount; i++)
		{
			float realT = (i + TimeOffset + MoveTimeOffset) * PointTime;
			Vector3 arcPos = get_arc_pos(realT, StartPosition, Target);
			
			// The arc is cut at the first dot that touches Level geometry; all dots beyond it stay
			// hidden.
			if (Physics2D.OverlapCircle(arcPos, 0.05f, 1 << LayerMask.NameToLayer("Level")) != null)
				break;
			
			Points.Add(arcPos);
			TrajectoryPoints[Points.Count - 1].transform.position = arcPos;
			// Dots shrink by 3% per step along the arc. For example, the fifth dot (i = 4) with no
			// offsets has a scale of 0.88.
			TrajectoryPoints[Points.Count - 1].transform.localScale = new Vector3(1f - 0.03f * (i + TimeOffset + MoveTimeOffset), 1f - 0.03f * (i + TimeOffset + MoveTimeOffset));
			TrajectoryPoints[Points.Count - 1].SetActive(true);
			TrajectorySprites[Points.Count - 1].color = Color;
		}
	}

	private void Update()
	{
		MoveTimeOffset += Time.deltaTime * TrajectoryMoveSpeed;

		// This wraps the scrolling offset into a range below PointTime, which makes the dots seem
		// to crawl along the arc.
		if (MoveTimeOffset >= PointTime)
			MoveTimeOffset -= PointTime;
	}
}
