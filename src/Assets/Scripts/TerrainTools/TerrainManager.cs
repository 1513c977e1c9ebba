/*
 * Builds a 3x3 grid of terrain tiles around the origin from one reference Terrain. The grid is
 * either cloned Unity terrains sharing a tree-less copy of its data, or baked meshes with
 * splat-textured materials and tree meshes batched per 4x4 slice. CreateTerrain picks the path
 * from the TerrainMeshResolution value, records the reference size, lightmap and excluded child
 * names, and tears the grid down when it gets no usable reference. CreateTerrainMesh and
 * CreateTrees run only on the mesh path, and CreateTrees calls CreateInstancedMesh. Height, normal
 * and lightmap-UV queries map world X/Z into the reference terrain's normalized space, and the
 * centre tile is the player area.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(GameLogic))]
public class TerrainManager : MonoBehaviour {

	
	/// <summary>
	/// Tiles per side of the grid, so the grid holds 9 tiles and the centre tile has index 4.
	/// </summary>
	private const int NUM_TERRAINS = 3;
	/// <summary>
	/// Tree slices per side in normalized terrain space, giving 16 slices, each 0.25 wide.
	/// </summary>
	private const int NUM_SLICE = 4;

	/// <summary>
	/// Set by the first Awake; any later instance destroys its own GameObject.
	/// </summary>
	private static TerrainManager instance;
    public static TerrainManager Instance { get { return instance; } }

    /// <summary>
    /// Names of reference-terrain children that are not copied. CreateTerrain replaces this list
    /// with the one passed to it, and a teardown clears it.
    /// </summary>
    [SerializeField]
    private string[] excludedChildren;
	
	/// <summary>
	/// Any value but ORGINAL selects the mesh path, and its integer value is the power of two used
	/// as the vertex step.
	/// </summary>
	private TerrainMeshResolution TMR;
	
	private GameObject[] terrains;
	/// <summary>
	/// Reference Terrain read by the height, normal and UV queries; null after a teardown.
	/// </summary>
	private Terrain ref_terrain;
	private Texture2D lightmapTexture;
	/// <summary>
	/// Reference terrain size: x comes from size.x and y from size.z.
	/// </summary>
	private Vector2 referenceSize;

    public string[] ExcludedChildren { get { return excludedChildren; } }
    public Texture2D LightmapTexture { get { return lightmapTexture; } }
    public Vector2 TerrainSize { get { return referenceSize; } }

    /// <summary>
    /// Bakes one mesh holding a copy of fromMesh transformed by each matrix. Vertex k of instance i
    /// lands at index i*vertexCount+k, and each triangle index of instance i is offset by
    /// i*vertexCount. For a 100-vertex mesh and 3 matrices, the result has 300 vertices and the
    /// third copy's triangles reference 200-299. Optional attributes are copied only when their
    /// array length equals the vertex count, and normals and tangents are copied untransformed. An
    /// empty matrix array yields an empty mesh.
    /// </summary>
    Mesh CreateInstancedMesh(Mesh fromMesh, Matrix4x4[] instances)
    {
        int numInstances = instances.Length;
        if (numInstances == 0)
            return new Mesh();

        int numVertices = fromMesh.vertexCount;
        BoneWeight[] mergedBoneWeights = fromMesh.boneWeights.Length == numVertices ? new BoneWeight[numVertices * numInstances] : null;
        Color[] mergedColors = fromMesh.colors.Length == numVertices ? new Color[numVertices * numInstances] : null;
        Color32[] mergedColors32 = fromMesh.colors32.Length == numVertices ? new Color32[numVertices * numInstances] : null;
        Vector3[] mergedNormals = fromMesh.normals.Length == numVertices ? new Vector3[numVertices * numInstances] : null;
        Vector4[] mergedTangents = fromMesh.tangents.Length == numVertices ? new Vector4[numVertices * numInstances] : null;
        Vector2[] mergedUVs = fromMesh.uv.Length == numVertices ? new Vector2[numVertices * numInstances] : null;
        Vector2[] mergedUV1s = fromMesh.uv1.Length == numVertices ? new Vector2[numVertices * numInstances] : null;
        Vector2[] mergedUV2s = fromMesh.uv2.Length == numVertices ? new Vector2[numVertices * numInstances] : null;

        Vector3[] mergedVertices = new Vector3[numVertices * numInstances];

        for (int i = 0; i < numInstances; i++)
        {
            for (int j = 0; j < numVertices; j++)
            {
                int index = i * numVertices + j;

                mergedVertices[index] = instances[i].MultiplyPoint(fromMesh.vertices[j]);

                if (mergedBoneWeights != null)
                    mergedBoneWeights[index] = fromMesh.boneWeights[j];

                if (mergedColors != null)
                    mergedColors[index] = fromMesh.colors[j];

                if (mergedColors32 != null)
                    mergedColors32[index] = fromMesh.colors32[j];

                if (mergedNormals != null)
                    mergedNormals[index] = fromMesh.normals[j];

                if (mergedTangents != null)
                    mergedTangents[index] = fromMesh.tangents[j];

                if (mergedUVs != null)
                    mergedUVs[index] = fromMesh.uv[j];

                if (mergedUV1s != null)
                    mergedUV1s[index] = fromMesh.uv1[j];

                if (mergedUV2s != null)
                    mergedUV2s[index] = fromMesh.uv2[j];
            }
        }

        List<int[]> subMeshes = new List<int[]>();

        // Each source submesh stays a separate submesh holding the triangles of every instance, so
        // the material slot order still matches.
        for (int i = 0; i < fromMesh.subMeshCount; i++)
        {
            int[] subMesh = fromMesh.GetTriangles(i);
            int[] mergedSubMesh = new int[subMesh.Length * numInstances];
            for (int j = 0; j < numInstances; j++)
            {
                for (int k = 0; k < subMesh.Length; k++)
                {
                    mergedSubMesh[j * subMesh.Length + k] = subMesh[k] + j * numVertices;
                }
            }
            subMeshes.Add(mergedSubMesh);
        }

        Mesh mesh = new Mesh();
        mesh.vertices = mergedVertices;
        mesh.bindposes = fromMesh.bindposes;

        if (mergedBoneWeights != null)
            mesh.boneWeights = mergedBoneWeights;

        if (mergedColors != null)
            mesh.colors = mergedColors;

        if (mergedColors32 != null)
            mesh.colors32 = mergedColors32;

        if (mergedNormals != null)
            mesh.normals = mergedNormals;

        if (mergedTangents != null)
            mesh.tangents = mergedTangents;

        if (mergedUVs != null)
            mesh.uv = mergedUVs;

        if (mergedUV1s != null)
            mesh.uv1 = mergedUV1s;

        if (mergedUV2s != null)
            mesh.uv2 = mergedUV2s;

        mesh.subMeshCount = subMeshes.Count;
        for (int i = 0; i < subMeshes.Count; i++)
        {
            mesh.SetTriangles(subMeshes[i], i);
        }
        return mesh;
    }
	
	/// <summary>
	/// Searches every loaded Texture2D, including ones not in a scene, and returns the first whose
	/// name contains "SplatAlpha 0"; this texture becomes the splat control map. Returns null with
	/// a warning when nothing matches.
	/// </summary>
	Texture2D GetTerrainAlphaTexture() {
		Texture2D[] textures = Resources.FindObjectsOfTypeAll<Texture2D>();
		for(int i = 0; i < textures.Length; i++) {
			if(textures[i].name.Contains("SplatAlpha 0")) {
				return textures[i];
			}
		}
		Debug.LogWarning("Can't find SplatAlpha 0 texture");
		return null;
	}
	
	/// <summary>
	/// Builds a triangle mesh from the heightmap, keeping every mul-th sample, where mul is 2
	/// raised to the TMR value. For a 513x513 heightmap with mul 2, each side keeps (512/2)+1 = 257
	/// vertices, spaced twice the original sample distance. Loop variable m walks world X and n
	/// walks world Z. Heights are read as [n*mul, m*mul] because the height array is indexed by row
	/// (Z) first.
	/// </summary>
	Mesh CreateTerrainMesh(TerrainData terrain)
	{
		float timer = Time.realtimeSinceStartup;
		int width = terrain.heightmapWidth;
		int length = terrain.heightmapHeight;

		int mul = (int)Mathf.Pow(2,(int)TMR);

		// Y is scaled by the full terrain height because GetHeights returns values normalized to
		// 0-1.
		Vector3 meshScale = new Vector3(terrain.size.x / (width-1) * mul, terrain.size.y, terrain.size.z / (length-1) * mul);
		// UVs use the original sample spacing, so multiplying by m*mul keeps them within 0-1
		// across the decimated grid.
		Vector2 uvScale = new Vector2(1f / (width-1), 1f / (length-1));

		float[,] heights = terrain.GetHeights(0, 0, width, length);

		// Integer division drops trailing samples when size-1 is not a multiple of mul.
		width = ((width-1) / mul) + 1;
		length = ((length-1) / mul) + 1;

		Vector3[] vertices = new Vector3[width * length];
		Vector3[] normals = new Vector3[width * length];
		Vector2[] uv0 = new Vector2[width * length];

		for (int m = 0; m < length; ++m)
		{
			for (int n = 0; n < width; ++n)
			{
				vertices[m * width + n] = Vector3.Scale(meshScale, new Vector3(m, heights[n * mul, m * mul], n));
				normals[m * width + n] = terrain.GetInterpolatedNormal((float)m / (length - 1), (float)n / (width - 1));
				uv0[m * width + n] = Vector2.Scale(new Vector2(m * mul, n * mul), uvScale);
			}
		}

		int index = 0;
		// Two triangles per grid cell: a 3x3 vertex grid has 2*2 cells and needs 24 indices.
		int[] indices = new int[(width - 1) * (length - 1) * 6];
		for (int m = 0; m < length - 1; ++m)
		{
			for (int n = 0; n < width - 1; ++n)
			{
				indices[index++] = m * width + n;
				indices[index++] = m * width + n + 1;
				indices[index++] = (m + 1) * width + n;

				indices[index++] = (m + 1) * width + n;
				indices[index++] = m * width + n + 1;
				indices[index++] = (m + 1) * width + n + 1;
			}
		}

		Mesh mesh = new Mesh();
		mesh.name = terrain.name + " mesh";
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uv0;
		// The second UV channel gets the same 0-1 coordinates, so the lightmap set in
		// CreateTerrain spans the whole tile.
		mesh.uv1 = uv0;
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
		mesh.RecalculateBounds();
		
		Debug.Log("Create Terrain Mesh in " + (Time.realtimeSinceStartup-timer).ToString() + "s");
		
		return mesh;
	}
	
	/// <summary>
	/// Sorts the reference terrain's tree instances into a 4x4 grid of slices in normalized
	/// position space and bakes one batched mesh per slice and tree prototype. Each such mesh,
	/// together with capsule colliders copied from the prototype prefab, is parented to every tile
	/// in terrains, so the tiles must already exist.
	/// </summary>
	void CreateTrees(TerrainData terrainData)
	{
		float timer = Time.realtimeSinceStartup;
		// Create the slices
        TreeSlice[] slices = new TreeSlice[NUM_SLICE * NUM_SLICE];
        float size_w = 1.0f / NUM_SLICE;
        float size_h = 1.0f / NUM_SLICE;
        float height = 0;


        // Row i covers normalized Z from i*0.25 and column j covers normalized X from j*0.25, so
        // the slice index is i*4+j.
        for (int i = 0; i < NUM_SLICE; i++)
        {
            float width = 0.0f;
            for (int j = 0; j < NUM_SLICE; j++)
            {
                slices[i * NUM_SLICE + j].rc = new Rect(width, height, size_w, size_h);
                slices[i * NUM_SLICE + j].trees = new Dictionary<int, List<Matrix4x4>>();
                width += size_w;
            }
            height += size_h;
        }
		
		
		// Instance positions are normalized to 0-1. A tree at (0.3, 0.6) in X/Z falls into row 2,
		// column 1, slice 9. The half-open tests put a tree at exactly 1.0 in no slice.
		foreach(TreeInstance instance in terrainData.treeInstances)
		{							
			float x =  instance.position.x;
			float y =  instance.position.z;
			
			for (int k = 0; k < NUM_SLICE * NUM_SLICE; k++)
			{
				float r_min_x = slices[k].rc.min.x;
			    float r_min_y = slices[k].rc.min.y;
				float r_max_x = slices[k].rc.max.x;
				float r_max_y = slices[k].rc.max.y;
				
				if(x >= r_min_x && x < r_max_x && y >= r_min_y && y < r_max_y)
				{	
					// The matrix scales by width, height and width, and translates to the position
					// scaled by terrain size. The baked vertices are therefore in tile-local
					// space, and no rotation is applied.
					Vector3 globalpos = Vector3.Scale(instance.position, terrainData.size);		
					Matrix4x4 mat = Matrix4x4.Scale(new Vector3(instance.widthScale, instance.heightScale, instance.widthScale));
					mat.SetColumn(3, new Vector4(globalpos.x, globalpos.y, globalpos.z, 1.0f));
					
					// Trees are grouped by prototype index, so a slice holds one transform list
					// per prototype.
					List<Matrix4x4> trees = null;
					slices[k].trees.TryGetValue(instance.prototypeIndex, out trees);
					
					if(trees == null) {	
						trees = new List<Matrix4x4>();
						trees.Add(mat);
						slices[k].trees.Add(instance.prototypeIndex, trees);
					} else {
						trees.Add(mat);
					}
				}
			}
		}

        for (int u = 0; u < slices.Length; u++)
        {
            // Each slice gets one meshes entry per prototype present in it, and prefabIndex
            // records which prototype the entry came from.
            slices[u].meshes = new MeshNode[slices[u].trees.Count];

            int i = 0;
            foreach (int key in slices[u].trees.Keys)
            {
                List<Matrix4x4> treeTransforms = null;
                if (slices[u].trees.TryGetValue(key, out treeTransforms))
                {
                    // The prototype prefab must carry a MeshFilter, and its shared mesh is the
                    // source for batching.
                    Mesh mesh = terrainData.treePrototypes[key].prefab.GetComponent<MeshFilter>().sharedMesh;
                    slices[u].meshes[i].prefabIndex = key;
                    slices[u].meshes[i].mesh = CreateInstancedMesh(mesh, treeTransforms.ToArray());
                    i++;
                }
            }
        }

        // All tiles share the baked meshes. Each tile gets its own GameObjects at local origin, so
        // the tile-local vertices line up with that tile.
        foreach (GameObject terrain in terrains)
        {
            for (int u = 0; u < slices.Length; u++)
            {
                for (int v = 0; v < slices[u].meshes.Length; v++)
                {
                    int index = slices[u].meshes[v].prefabIndex;

                    GameObject go = new GameObject(terrainData.treePrototypes[index].prefab.name + "_Slice_" + u);
                    go.transform.parent = terrain.transform;
                    go.transform.localPosition = new Vector3(0, 0, 0);

                    MeshFilter filter = (MeshFilter)go.AddComponent("MeshFilter");
                    filter.sharedMesh = slices[u].meshes[v].mesh;

                    MeshRenderer renderer = (MeshRenderer)go.AddComponent("MeshRenderer");
                    renderer.castShadows = false;
                    renderer.receiveShadows = false;


                    // Materials come from the prefab's renderer. Their _MainTex texture, offset
                    // and scale are copied onto the renderer's materials. The two soft-occlusion
                    // tree shaders are swapped for a cutout shader and a plain diffuse shader, and
                    // leaves keep their cutout threshold.
                    Material[] mats = terrainData.treePrototypes[index].prefab.renderer.sharedMaterials;
                    renderer.materials = mats;

                    for (int i = 0; i < mats.Length; i++)
                    {
                        Texture tex = mats[i].GetTexture("_MainTex");
                        Vector2 offset = mats[i].GetTextureOffset("_MainTex");
                        Vector2 scale = mats[i].GetTextureScale("_MainTex");
                        renderer.materials[i].SetTexture("_MainTex", tex);
                        renderer.materials[i].SetTextureOffset("_MainTex", offset);
                        renderer.materials[i].SetTextureScale("_MainTex", scale);

                        if (mats[i].shader.name == "Nature/Tree Soft Occlusion Leaves")
                        {
                            renderer.materials[i].shader = Shader.Find("Transparent/Cutout/Diffuse");
                            renderer.materials[i].SetColor("_Color", Color.white);
                            renderer.materials[i].SetFloat("_Cutoff", mats[i].GetFloat("_Cutoff"));
                        }
                        else if (mats[i].shader.name == "Nature/Tree Soft Occlusion Bark")
                        {
                            renderer.materials[i].shader = Shader.Find("Mobile/Diffuse");
                        }
                        else
                        {
                            Debug.LogWarning("Invalid shader van a fán bakker! Aminek a neve:" + mats[i].shader.name);
                        }
                    }

                    // For each prototype in this slice whose prefab has a CapsuleCollider, a
                    // collider is made for every tree transform. It sits at the matrix translation
                    // and copies the prefab collider's center, direction, height and radius,
                    // without the tree's scale.
                    foreach (int key in slices[u].trees.Keys)
                    {
                        CapsuleCollider original_collider = terrainData.treePrototypes[key].prefab.GetComponent<CapsuleCollider>();
                        List<Matrix4x4> treeTransforms = null;
                        if (original_collider && slices[u].trees.TryGetValue(key, out treeTransforms))
                        {
                            foreach (Matrix4x4 mat in treeTransforms)
                            {
                                GameObject colliderGO = new GameObject();
                                colliderGO.name = "Tree Collider";
                                colliderGO.transform.parent = go.transform;
                                Vector4 pos = mat.GetColumn(3);
                                colliderGO.transform.localPosition = new Vector3(pos.x, pos.y, pos.z);
                                CapsuleCollider collider = (CapsuleCollider)colliderGO.AddComponent("CapsuleCollider");
                                collider.center = original_collider.center;
                                collider.direction = original_collider.direction;
                                collider.height = original_collider.height;
                                collider.radius = original_collider.radius;
                            }
                        }
                    }
                }
            }
        }
		
		Debug.Log("Create Trees in " + (Time.realtimeSinceStartup-timer).ToString() + "s");
	}
	
	/// <summary>
	/// Rebuilds the tile grid from referenceTerrain. When referenceTerrain is null or has no
	/// Terrain component, it clears the stored state and destroys the previous tiles instead. tmr
	/// is stored in either case.
	/// </summary>
	public void CreateTerrain(GameObject referenceTerrain, string[] excluded, TerrainMeshResolution tmr)
	{
		float timer = Time.realtimeSinceStartup;
		TMR = tmr;
		
		if(referenceTerrain != null && (ref_terrain = referenceTerrain.GetComponent<Terrain>()) != null)
		{
            excludedChildren = excluded;

            referenceSize = new Vector2(ref_terrain.terrainData.size.x, ref_terrain.terrainData.size.z);
			
			// The lightmap texture is taken only when the terrain's lightmap index is inside the
			// scene's lightmap array; otherwise the previous value stays.
			if(ref_terrain.lightmapIndex >= 0 && ref_terrain.lightmapIndex < LightmapSettings.lightmaps.Length)
				lightmapTexture = LightmapSettings.lightmaps[ref_terrain.lightmapIndex].lightmapFar;
				
			if(TMR != TerrainMeshResolution.ORGINAL)
			{
				TerrainData td = ref_terrain.terrainData;
				
				terrains = new GameObject[NUM_TERRAINS * NUM_TERRAINS];
				
				// Tiles are placed by their corner, so starting 1.5 sizes back centres the grid.
				// For a 1000-unit terrain the corners sit at -1500, -500 and 500, and the centre
				// tile spans -500 to 500, the range GetHeight wraps into.
				float zpos = -referenceSize.y * NUM_TERRAINS * 0.5f;
				
				GameObject terrainTemplate = null;
                

				
				for (int z = 0; z < NUM_TERRAINS; z++)
				{
					float xpos = -referenceSize.x * NUM_TERRAINS * 0.5f;
					
					for (int x = 0; x < NUM_TERRAINS; x++)
					{
						GameObject go;
						// Only the first tile is built by hand. The other eight are clones of it,
						// sharing its mesh, its material settings and its copied children.
						if(terrainTemplate == null)
						{								
							Mesh mesh = CreateTerrainMesh(td);
							
							terrainTemplate = new GameObject("TerrainMesh");
							terrainTemplate.layer = LayerMask.NameToLayer("Terrain");
							terrainTemplate.transform.position = new Vector3(xpos, 0.0f, zpos);
							MeshCollider meshCollider = (MeshCollider)terrainTemplate.AddComponent("MeshCollider");
							MeshFilter meshFilter = (MeshFilter)terrainTemplate.AddComponent("MeshFilter");
							MeshRenderer meshRenderer = (MeshRenderer)terrainTemplate.AddComponent("MeshRenderer");
							meshCollider.sharedMesh = mesh;
							meshFilter.sharedMesh = mesh;
							meshRenderer.material = new Material(Shader.Find("Nature/Terrain/Diffuse"));
							meshRenderer.lightmapIndex = ref_terrain.lightmapIndex;
							meshRenderer.castShadows = false;
							meshRenderer.receiveShadows = false;
							
							for(int i = 0; i < td.splatPrototypes.Length; i++)
							{
								Texture t = td.splatPrototypes[i].texture;
								Vector2 offset = td.splatPrototypes[i].tileOffset;
								Vector2 scale = td.splatPrototypes[i].tileSize;
								string s = ("_Splat") + i.ToString();
								meshRenderer.material.SetTexture(s, t);
								meshRenderer.material.SetTextureOffset(s,offset);
								// Tile size is turned into repeats across the terrain: a 1000-unit
								// terrain with a 15-unit tile repeats about 66.7 times.
								meshRenderer.material.SetTextureScale(s, new Vector2(referenceSize.x / scale.x,referenceSize.y / scale.y));
							}
							meshRenderer.material.SetTexture("_Control", GetTerrainAlphaTexture());
							
							// Children whose names appear in excluded are skipped, and the rest
							// are cloned under the template at the same local position.
							for (int i = 0; i < referenceTerrain.transform.childCount; i++)
							{
								Transform child = referenceTerrain.transform.GetChild(i);
								
								bool createInstance = true;
								
								for (int j = 0; j < excluded.Length; j++)
								{
									if(excluded[j] == child.name)
									{
										createInstance = false;
										break;
									}
								}
								
								if(createInstance)
								{
									GameObject child_gameobject = (GameObject)Object.Instantiate(child.gameObject);
									child_gameobject.transform.parent = terrainTemplate.transform;
									child_gameobject.transform.localPosition = child.localPosition;
									child_gameobject.transform.rotation = child.localRotation;
								}
							}
							go = terrainTemplate;
						}
						else
							go = (GameObject)Object.Instantiate(terrainTemplate, new Vector3(xpos, 0.0f, zpos), Quaternion.identity);
						
						// Each tile is named with the reference name plus its index z*3+x, from 0
						// to 8.
						go.name = referenceTerrain.name + (z * NUM_TERRAINS + x).ToString();
						go.transform.parent = transform;
						terrains[z * NUM_TERRAINS + x] = go;
						xpos += referenceSize.x;
					}
					zpos += referenceSize.y;
				}

				// Runs after the loop, so every tile exists to receive the tree objects.
				CreateTrees(td);
			}
			else
			{
				// A copy of the terrain data with no trees or prototypes is shared by all nine
				// cloned terrains, so the reference data itself is not changed.
				TerrainData td = (TerrainData) Object.Instantiate(ref_terrain.terrainData);
				td.treeInstances = new TreeInstance[0];
				td.treePrototypes = new TreePrototype[0];
						
				terrains = new GameObject[NUM_TERRAINS * NUM_TERRAINS];
				
				float zpos = -referenceSize.y * NUM_TERRAINS * 0.5f;
				
				GameObject terrainTemplate = null;

				for (int z = 0; z < NUM_TERRAINS; z++)
				{
					float xpos = -referenceSize.x * NUM_TERRAINS * 0.5f;
					
					for (int x = 0; x < NUM_TERRAINS; x++)
					{
						GameObject go;
						if(terrainTemplate == null)
						{						
							terrainTemplate = (GameObject) Object.Instantiate(referenceTerrain, new Vector3(xpos, 0.0f, zpos), Quaternion.identity);
							terrainTemplate.GetComponent<Terrain>().castShadows = false;
							terrainTemplate.layer = LayerMask.NameToLayer("Terrain");
							
							for (int i = 0; i < excluded.Length; i++) 
							{
                                Transform exclude = terrainTemplate.transform.Find(excluded[i]); 
								
								if(exclude)
								{
									// Excluded children are removed at once because the template
									// is cloned later in this same call; a deferred Destroy would
									// leave them in the clones.
									exclude.parent = null;
									DestroyImmediate(exclude.gameObject);
								}
							}
							go = terrainTemplate;
						} else
							go = (GameObject) Object.Instantiate(terrainTemplate, new Vector3(xpos, 0.0f, zpos), Quaternion.identity);
						
						go.name = referenceTerrain.name + (z * NUM_TERRAINS + x).ToString();
						
						Terrain terrain = go.GetComponent<Terrain>();
						// The same LOD settings and the shared data apply to every tile, including
						// the template.
						terrain.heightmapPixelError = 100;
						terrain.basemapDistance = 100;
						terrain.terrainData = td;
						go.transform.parent = transform;
						
						terrains[z * NUM_TERRAINS + x] = go;
						xpos += referenceSize.x;
					}
					zpos += referenceSize.y;
				}
				
				// Links each tile to its grid neighbours, and edge tiles pass null on their open
				// sides. SetNeighbors takes left, top, right, bottom, so the tile at higher z is
				// passed as top.
				for (int z = 0; z < NUM_TERRAINS; z++)
				{
					int n_z = z + 1;
					int p_z = z - 1;
					
					for (int x = 0; x < NUM_TERRAINS; x++)
					{	
						int p_x = x - 1;
						int n_x = x + 1;
						
						Terrain p_x_terrain = p_x >= 0 ? terrains[z * NUM_TERRAINS + p_x].GetComponent<Terrain>() : null;
						Terrain n_x_terrain = n_x < NUM_TERRAINS ? terrains[z * NUM_TERRAINS + n_x].GetComponent<Terrain>() : null;
						
						Terrain n_z_terrain = n_z < NUM_TERRAINS ? terrains[n_z * NUM_TERRAINS + x].GetComponent<Terrain>() : null;
						Terrain p_z_terrain = p_z >= 0 ? terrains[p_z * NUM_TERRAINS + x].GetComponent<Terrain>() : null;

						Terrain cterrain = terrains[z * NUM_TERRAINS + x].GetComponent<Terrain>();
						if(cterrain != null)
							cterrain.SetNeighbors(p_x_terrain, n_z_terrain, n_x_terrain, p_z_terrain);
					}
				}			
			}		
		}
		else
		{
			// Teardown clears all references. Destroy is deferred, so the old tiles remain until
			// the end of the frame.
			excludedChildren = null;
			
			ref_terrain = null;
			
			lightmapTexture = null;
			
			referenceSize = Vector2.zero;
			
			if(terrains != null)
            {
                for (int i = 0; i < terrains.Length; i++)
                {
                    Destroy(terrains[i]);
                }
            }
			
			terrains = null;
		}
		
		Debug.Log("Create terrain : " + (Time.realtimeSinceStartup-timer).ToString() + "s");
	}

    /// <summary>
    /// Keeps the first instance. A later one destroys its whole GameObject, including the GameLogic
    /// component it requires.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

	/// <summary>
	/// Wraps x and y once by one terrain size into the centre tile's range, then maps them to 0-1
	/// for the reference data. With a 1000-unit terrain, x = 700 becomes -300 and then 0.2. Values
	/// more than 1.5 sizes from the origin are wrapped only once. Needs a reference set by
	/// CreateTerrain.
	/// </summary>
	public float GetHeight(float x, float y)
	{
		float w2 = referenceSize.x * 0.5f;
		float l2 = referenceSize.y * 0.5f;
		
		if(x > w2) x -= referenceSize.x;
		if(x < -w2) x += referenceSize.x;
		
		if(y > l2) y -= referenceSize.y;
		if(y < -l2) y += referenceSize.y;
		
		float px = (x + w2) / referenceSize.x;
		float py = (y + l2) / referenceSize.y;
		
		return ref_terrain.terrainData.GetInterpolatedHeight(px,py);
	}
	
	/// <summary>
	/// Uses the same wrapping and mapping as GetHeight and returns the reference terrain's
	/// interpolated normal.
	/// </summary>
	public Vector3 GetNormal(float x, float y)
	{
		float w2 = referenceSize.x * 0.5f;
		float l2 = referenceSize.y * 0.5f;
		
		if(x > w2) x -= referenceSize.x;
		if(x < -w2) x += referenceSize.x;
		
		if(y > l2) y -= referenceSize.y;
		if(y < -l2) y += referenceSize.y;
		
		float px = (x + w2) / referenceSize.x;
		float py = (y + l2) / referenceSize.y;
		
		return ref_terrain.terrainData.GetInterpolatedNormal(px,py);
	}
	
	/// <summary>
	/// Uses the same wrapping as GetHeight. The normalized position itself is the lightmap UV,
	/// matching the 0-1 second UV channel of the baked mesh.
	/// </summary>
	public Vector2 GetLightMapuv(float x, float y)
	{
		float w2 = referenceSize.x * 0.5f;
		float l2 = referenceSize.y * 0.5f;
		
		if(x > w2) x -= referenceSize.x;
		if(x < -w2) x += referenceSize.x;
		
		if(y > l2) y -= referenceSize.y;
		if(y < -l2) y += referenceSize.y;
		
		float px = (x + w2) / referenceSize.x;
		float py = (y + l2) / referenceSize.y;
		
		return new Vector2(px,py);
	}
	
	/// <summary>
	/// Index 4 is z=1, x=1, the centre tile; the result is null before any grid is built.
	/// </summary>
	public GameObject GetPlayerArea() {
		return terrains != null ? terrains[4] : null;
	}

    /// <summary>
    /// Looks for a direct child named WaterTriggers on the centre tile. Needs a built grid, since
    /// GetPlayerArea returns null otherwise.
    /// </summary>
    public bool CheckWater()
    {
        GameObject playerArea = GetPlayerArea();
        return playerArea.transform.FindChild("WaterTriggers") != null;
    }
	
}
