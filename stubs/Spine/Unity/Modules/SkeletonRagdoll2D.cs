// TEMP
using UnityEngine;
namespace Spine.Unity.Modules {
public class SkeletonRagdoll2D : MonoBehaviour {
 public void Apply(){} public void Remove(){} public Rigidbody2D GetRigidbody(string n)=>null; public Rigidbody2D RootRigidbody; public Vector3 EstimatedSkeletonPosition; public void SetSkeletonPosition(Vector3 v){} public float rotationLimit;
}}
