// Full and Half are the mesh step as a power of two; ORGINAL keeps the Unity terrain.
public enum TerrainMeshResolution
{
	Full = 0,
	Half = 1,
	ORGINAL = 2
}
