using UnityEngine;

/// <summary>
/// This class is used to duplicate meshes. It instantiates a copy of the mesh.
/// </summary>
public class MeshInstance : MonoBehaviour
{
    public Mesh InstancedMesh;

    public int InstanceCount = 1;

    private void Awake()
    {
        // With no source mesh the MeshFilter keeps whatever mesh it already had.
        if (InstancedMesh != null)
        {
            // A fresh Mesh gives this object its own copy, so later edits here never reach the
            // shared source asset.
            Mesh newMesh = new Mesh();

            // subMeshCount must be set before SetIndices, which rejects a submesh index at or
            // above it.
            newMesh.subMeshCount = InstancedMesh.subMeshCount;
            newMesh.vertices = InstancedMesh.vertices;
            newMesh.uv = InstancedMesh.uv;
            newMesh.normals = InstancedMesh.normals;
            newMesh.tangents = InstancedMesh.tangents;

            for (int i = 0; i < InstancedMesh.subMeshCount; i++)
            {
                newMesh.SetIndices(
                    InstancedMesh.GetIndices(i), 
                    InstancedMesh.GetTopology(i), 
                    i);
            }

            // Needs a MeshFilter on the same GameObject.
            GetComponent<MeshFilter>().mesh = newMesh;
        }
    }

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
