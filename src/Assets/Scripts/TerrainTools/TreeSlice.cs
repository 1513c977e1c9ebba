using System.Collections.Generic;
using UnityEngine;

public struct TreeSlice
{
	public Rect rc;
	public Dictionary<int, List<Matrix4x4>> trees;
	public MeshNode[] meshes;
}
