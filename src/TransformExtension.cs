/*
 * Transform helpers that destroy all children or set a layer on a whole hierarchy.
 */
using UnityEngine;

public static class TransformExtension
{
	public static Transform Clear(this Transform transform)
	{
		foreach (Transform childTransform in transform)
		{
			// Destroy is deferred to the end of the frame, so the objects are still present while
			// the loop runs.
			GameObject.Destroy(childTransform.gameObject);
		}
		// Returning the transform allows further calls to be chained.
		return transform;
	}

	public static void SetLayerRecursive(this Transform trans, int layer)
	{
		trans.gameObject.layer = layer;
		foreach (Transform child in trans)
			SetLayerRecursive(child, layer);
	}
}
