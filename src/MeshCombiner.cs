using System.Collections.Generic;
using UnityEngine;

namespace app.util
{
	/// <summary>
	/// Gathers the meshes of its children into one mesh on its own MeshFilter (and MeshCollider,
	/// when it has one), in its own space. The children stay as they are.
	/// </summary>
	public class MeshCombiner : MonoBehaviour
	{
		/// <summary>The mesh the last Combine made.</summary>
		Mesh combined_mesh_ = null;

		public void Combine()
		{
			List<Vector3> vertices = new List<Vector3>();
			List<int> triangles = new List<int>();
			foreach (MeshFilter filter in GetComponentsInChildren<MeshFilter>())
			{
				// Its own filter is where the result goes.
				if (filter.gameObject == gameObject || !filter.sharedMesh)
				{
					continue;
				}
				Mesh mesh = filter.sharedMesh;
				int base_index = vertices.Count;
				foreach (Vector3 vertex in mesh.vertices)
				{
					vertices.Add(transform.InverseTransformPoint(filter.transform.TransformPoint(vertex)));
				}
				foreach (int index in mesh.triangles)
				{
					triangles.Add(base_index + index);
				}
			}

			Mesh combined = new Mesh();
			combined.name = name + "_Combined";
			combined.vertices = vertices.ToArray();
			combined.triangles = triangles.ToArray();

			MeshFilter own_filter = GetComponent<MeshFilter>();
			if (!own_filter)
			{
				own_filter = gameObject.AddComponent<MeshFilter>();
			}
			own_filter.sharedMesh = combined;
			MeshCollider own_collider = GetComponent<MeshCollider>();
			if (own_collider)
			{
				own_collider.sharedMesh = combined;
			}

			if (combined_mesh_)
			{
				Destroy(combined_mesh_);
			}
			combined_mesh_ = combined;
		}
	}
}
