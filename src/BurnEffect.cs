/*
 * Activate makes the particles emit from the mesh that the spine's child MeshFromColliders keeps
 * rebuilding, then starts them playing.
 */
using UnityEngine;

public class BurnEffect : MonoBehaviour
{
	public ParticleSystem _particles;

	void Start()
	{
	}

	public void Activate(SpineController spine)
	{
		ParticleSystem.ShapeModule shape = _particles.shape;
		shape.enabled = true;
		MeshFromColliders meshBuilder = spine.GetComponentInChildren<MeshFromColliders>();
		meshBuilder.BuildMeshContiniously = true;
		shape.meshRenderer = meshBuilder.GetComponent<MeshRenderer>();
		_particles.Play();
	}

	void Update()
	{
	}
}
