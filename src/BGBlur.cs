/*
 * Fades this sprite's black tint toward MaxAlpha while Blurred and toward zero otherwise, by
 * TransitionSpeed per second; at 2 and 60 fps, reaching 0.5 takes about 15 frames.
 */
using UnityEngine;

public class BGBlur : MonoBehaviour
{
	public bool Blurred;

	private SpriteRenderer _renderer;
	public float TransitionSpeed = 2;
	public float MaxAlpha = 0.5f;

	void Awake()
	{
		_renderer = GetComponent<SpriteRenderer>();
		_renderer.color = new Color(0, 0, 0, 0);
	}

	void Update ()
	{
		if (Blurred)
		{
			if (_renderer.color.a < MaxAlpha)
			{
				_renderer.color = new Color(0, 0, 0, _renderer.color.a + TransitionSpeed * Time.deltaTime);
			}
		}
		if (!Blurred)
		{
			if (_renderer.color.a > 0)
			{
				_renderer.color = new Color(0, 0, 0, _renderer.color.a - TransitionSpeed * Time.deltaTime);
			}
		}
	}
}
