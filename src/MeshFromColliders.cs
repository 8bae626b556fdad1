using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a mesh from the polygon colliders of the character it belongs to, so that burn and fire
/// particles can be emitted from the character's shape; rebuilt every frame while
/// BuildMeshContiniously is on, so the mesh follows the pose and the ragdoll.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class MeshFromColliders : MonoBehaviour
{
    public bool BuildMeshContiniously;

    void LateUpdate()
    {
        if (BuildMeshContiniously)
        {
            BuildMesh();
        }
    }

    public void BuildMesh()
    {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();

        foreach (var polygon in transform.parent.GetComponentsInChildren<PolygonCollider2D>())
        {
            for (int path = 0; path < polygon.pathCount; path++)
            {
                var points = polygon.GetPath(path);
                var local = new List<Vector3>();
                foreach (var point in points)
                {
                    local.Add(transform.InverseTransformPoint(polygon.transform.TransformPoint(point)));
                }

                foreach (var index in new Triangulator(local).Triangulate())
                {
                    triangles.Add(vertices.Count + index);
                }
                vertices.AddRange(local);
            }
        }

        var mesh = new Mesh();
        mesh.SetVertices(vertices);
        mesh.SetIndices(triangles.ToArray(), MeshTopology.Triangles, 0);
        GetComponent<MeshFilter>().mesh = mesh;
    }
}
