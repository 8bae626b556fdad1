/*
 * Moves a background by a fraction of the camera's motion each LateUpdate. With both stored
 * origins zero, the position is ParallaxX/ParallaxY times the camera position: 0 keeps it fixed
 * and 1 follows the camera. z is forced to ZPosition.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParallaxBackground : MonoBehaviour {
	[Range(0f, 1f)]
	public float ParallaxX;
	[Range(0f, 1f)]
	public float ParallaxY;
	[Range(-5f, 5f)]
	public float ZPosition;
	
	private Camera _camera;
	
	protected Vector3 _originalPos;
	protected Vector3 _originalCameraPos;
	
	// Use this for initialization
	void Start () {
		_camera = Camera.main;
		_originalCameraPos = Vector3.zero;
		_originalPos = Vector3.zero;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		Vector3 cameraPositionDiff = _originalCameraPos - _camera.transform.position;
		transform.position = _originalPos - new Vector3(ParallaxX * cameraPositionDiff.x, ParallaxY * cameraPositionDiff.y);
		transform.position = new Vector3(transform.position.x, transform.position.y, ZPosition);
	}
}
