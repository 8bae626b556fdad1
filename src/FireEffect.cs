/*
 * Activate makes the particles emit from the character's MeshFromColliders renderer, turning on
 * the shape module and continuous mesh rebuilding before playing.
 */
using Spine.Unity;
using Spine.Unity.Examples;
using UnityEngine;

public class FireEffect : MonoBehaviour
{
    public ParticleSystem _particles;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void Activate(SpineController spine)
    {
        ParticleSystem.ShapeModule shape = _particles.shape;
        shape.enabled = true;
        var mesh = spine.GetComponentInChildren<MeshFromColliders>();
        // Continuous rebuilding keeps the emission mesh matching the colliders as they move.
        mesh.BuildMeshContiniously = true;
        shape.meshRenderer =
            mesh.GetComponent<MeshRenderer>();
        
        _particles.Play();
    }
}
