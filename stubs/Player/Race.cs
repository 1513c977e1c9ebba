// Stand-in for the game's map scenes and race prefabs (engine scenes are not written as files here):
// the host builds, in code, the same plain level under each map id of DataSettings.xml.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    const float MapSize = 500f;

    static void RegisterRace()
    {
        foreach (MapInfo map in GameSettings.Instance.AllMaps)
            PlayerLoop.RegisterScene(map.Id, MapScene);
        PlayerLoop.RegisterPrefab("Gate", () => Trigger("Gate", typeof(Gate), 6f));
        PlayerLoop.RegisterPrefab("Collectible", () => Trigger("Collectible", typeof(Collectible), 2f));
        PlayerLoop.RegisterPrefab("NavMeshAgent", () => Make("NavMeshAgent", null, typeof(NavMeshAgent)));
        PlayerLoop.RegisterPrefab("StartCamera", () =>
        {
            GameObject cam = Make("StartCamera", null, typeof(Animator));
            Make("Camera", Make("CamRotCenter", cam.transform).transform);
            return cam;
        });
        PlayerLoop.RegisterPrefab("Tree", () =>
        {
            GameObject tree = Make("Tree", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(CapsuleCollider));
            Mesh mesh = new Mesh { name = "Tree" };
            mesh.vertices = new[] { new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 6f, 0f) };
            mesh.triangles = new[] { 0, 2, 1 };
            tree.GetComponent<MeshFilter>().sharedMesh = mesh;
            tree.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Nature/Tree Soft Occlusion Bark")) { name = "Bark" } };
            return tree;
        });
    }

    /// <summary>A trigger the cars drive through: a gate, a checkpoint or a collectible.</summary>
    static GameObject Trigger(string name, Type script, float size)
    {
        GameObject go = Make(name, null, typeof(BoxCollider), script);
        BoxCollider box = go.GetComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(size, 4f, size);
        box.center = new Vector3(0f, 2f, 0f);
        Fill(go.GetComponent(script), 2);   // a gate's or checkpoint's particles
        return go;
    }

    static Vector3 OnCircle(int i, int count, float radius)
    {
        float a = i * Mathf.PI * 2f / count;
        return new Vector3(MapSize / 2f + radius * Mathf.Sin(a), 0f, MapSize / 2f + radius * Mathf.Cos(a));
    }

    /// <summary>A point of the terrain at its height, in the terrain's own coordinates.</summary>
    static Vector3 Ground(TerrainData data, Vector3 p)
    {
        return new Vector3(p.x, data.GetInterpolatedHeight(p.x / MapSize, p.z / MapSize), p.z);
    }

    /// <summary>Spawn points, checkpoints and objects of one mode, in the terrain's own coordinates.</summary>
    static Transform Mode(Transform parent, string name, int checkpoints, bool track)
    {
        TerrainData data = parent.GetComponent<Terrain>().terrainData;
        Transform mode = Make(name, parent).transform;
        Transform content = track ? Make("0", mode).transform : mode;
        Transform set = Make("0", Make("SpawnPoints", content).transform).transform;
        for (int i = 0; i < 6; i++)
        {
            Transform point = Make("Spawn" + i, set).transform;
            point.localPosition = Ground(data, new Vector3(MapSize / 2f - 80f + (i % 2) * 6f, 0f, MapSize / 2f - 20f - (i / 2) * 8f));
        }
        Transform list = Make("Checkpoints", content).transform;
        for (int i = 0; i < checkpoints; i++)
        {
            GameObject cp = track ? Trigger("Checkpoint" + i, typeof(CheckPoint), 14f) : Make("Point" + i, null);
            cp.transform.SetParent(list, false);
            // on a circle; the collector's points, far more than its pins, wind out from the centre over the map
            cp.transform.localPosition = Ground(data, name == "Collector" ? OnCircle(i, 7, 30f + 4f * i) : OnCircle(i, checkpoints, 80f));
        }
        Transform objects = Make("Objects", content).transform;
        ParticleAnimation smoke = Add<ParticleAnimation>("Smoke", objects);
        smoke.StartTimeRange = new TimeRange { min = 1f, max = 2f };
        smoke.StopTimeRange = new TimeRange { min = 1f, max = 2f };
        smoke.RunTimeRange = new TimeRange { min = 2f, max = 4f };
        smoke.PauseTimeRange = new TimeRange { min = 1f, max = 3f };
        Make("Particles", smoke.transform, typeof(ParticleSystem));
        Make("WindTurbine", objects, typeof(Animation), typeof(WindTurbine));
        MeshInstance fence = Add<MeshInstance>("Fence", objects);
        fence.gameObject.AddComponent<MeshFilter>();
        fence.InstancedMesh = Resources.Load<GameObject>("Tree").GetComponent<MeshFilter>().sharedMesh;
        if (track)
        {
            CurvySpline spline = Add<CurvySpline>("Spline", content);
            for (int i = 0; i < checkpoints * 2; i++)
                Make("CP" + i, spline.transform).transform.localPosition = Ground(data, OnCircle(i, checkpoints * 2, 80f));
        }
        return mode;
    }

    static GameObject ReferenceTerrain()
    {
        TerrainData data = new TerrainData { name = "MapData" };
        data.heightmapResolution = 33;
        data.size = new Vector3(MapSize, 20f, MapSize);
        float[,] heights = new float[33, 33];
        for (int z = 0; z < 33; z++)
            for (int x = 0; x < 33; x++)
                heights[z, x] = 0.25f + 0.1f * Mathf.Sin(x * 0.39f) * Mathf.Cos(z * 0.39f);
        data.SetHeights(0, 0, heights);
        data.treePrototypes = new[] { new TreePrototype { prefab = Resources.Load<GameObject>("Tree") } };
        data.treeInstances = new[] { new TreeInstance { position = new Vector3(0.3f, 0.25f, 0.7f), widthScale = 1f, heightScale = 1f } };

        GameObject terrain = Make("Terrain", null, typeof(Terrain), typeof(TerrainCollider));
        terrain.layer = LayerMask.NameToLayer("Terrain");
        terrain.GetComponent<Terrain>().terrainData = data;
        terrain.GetComponent<TerrainCollider>().terrainData = data;
        Make("Rocks", terrain.transform);
        Mode(terrain.transform, "Race", 6, true);
        Mode(terrain.transform, "ABRace", 6, true);
        Mode(terrain.transform, "Jam", 8, false);
        Mode(terrain.transform, "Collector", 48, false);
        Mode(terrain.transform, "Freeride", 6, false);
        // the reference terrain is a template: the game builds the tiles from it
        terrain.SetActive(false);
        return terrain;
    }

    static void MapScene()
    {
        Camera();
        InputManager input = Add<InputManager>("InputManager", null);
        input.InputHolder = Make("InputHolder", input.transform);

        GameObject root = Make("GameLogic", null);
        GameLogic logic = root.AddComponent<GameLogic>();
        logic.referenceTerrain = ReferenceTerrain();
        logic.navMeshAgentPrefab = Resources.Load<GameObject>("NavMeshAgent");
        logic.StartCamera = Resources.Load<GameObject>("StartCamera");
        logic.CountDownPanel = Add<Image>("CountDownPanel", root.transform);
        logic.CountDownPanel.gameObject.AddComponent<Animator>();
        logic.CountDownLabel = Add<Text>("CountDown value", logic.CountDownPanel.transform);
        logic.ResultsPanel = Add<Image>("ResultsPanel", root.transform);
        Transform results = logic.ResultsPanel.transform;
        logic.ResultsCareerItemsHolder = Make("ResultsCareerItemsHolder", results);
        logic.ResultsCareerRewardText = Add<Text>("ResultsCareerReward value", logic.ResultsCareerItemsHolder.transform);
        logic.ResultsCareerRewardText.gameObject.AddComponent<Animator>();
        logic.ResultsCareerRewardDoubler = Add<Button>("DoubleRewardButton", logic.ResultsCareerItemsHolder.transform);
        logic.ResultsRestartButton = Add<Button>("RestartButton", results);
        logic.ResultCareerEntryFee = Add<Image>("ResultCareerEntryFee", logic.ResultsRestartButton.transform);
        logic.ResultCareerEntryFeeText = Add<Text>("ResultCareerEntryFeeText value", logic.ResultCareerEntryFee.transform);
        logic.ResultsShield = Add<Image>("ResultsShield", results);
        logic.ResultsPosition = Add<Text>("ResultsPosition value", logic.ResultsShield.transform);
        logic.ResultsPosition2 = Add<Text>("ResultsPosition2 value", logic.ResultsShield.transform);
        logic.ResultsShield2 = Add<Image>("ResultsShield2", results);
        logic.ResultsPosition3 = Add<Text>("ResultsPosition3 value", logic.ResultsShield2.transform);
        logic.ResultsPosition4 = Add<Text>("ResultsPosition4 value", logic.ResultsShield2.transform);
        logic.ResultsStars = new[] { Add<Image>("ResultsStar1", results), Add<Image>("ResultsStar2", results), Add<Image>("ResultsStar3", results) };
        logic.ResultTitle = Add<Text>("ResultTitle value", results);
        logic.ResultLabel = Add<Text>("ResultLabel value", results);
        logic.ResultsScoreLabel = Add<Text>("ResultsScore value", results);
        logic.resultsPositionLabels = Enumerable.Range(0, 6).Select(i =>
        {
            ResultsPositionLabel label = Add<ResultsPositionLabel>("ResultsRow" + i, logic.ResultsPanel.transform);
            label.Stars = new[] { Add<Image>("Star1", label.transform), Add<Image>("Star2", label.transform), Add<Image>("Star3", label.transform) };
            return Fill(label);
        }).ToArray();
        GameObject hud = Make("HUD", root.transform);
        logic.PositionsLabel = Add<Text>("PositionsLabel value", hud.transform);
        logic.positionLabels = Enumerable.Range(0, 6).Select(i => Fill(Add<PositionLabel>("Position" + i, logic.PositionsLabel.transform))).ToArray();
        logic.TopInfoLabel = Add<Text>("TopInfo value", Make("TopInfoPanel", hud.transform).transform);
        logic.playerSpeed = Add<Text>("Speed value", Make("SpeedPanel", hud.transform).transform);
        logic.RTCam = Make("RTCam", Make("CompassCamera", hud.transform).transform);
        logic.GUIArrowTarget = Make("GUIArrowTarget", hud.transform, typeof(SpriteRenderer));
        logic.GUISounds = Add<MenuSound>("GUISounds", root.transform);
        logic.Voices = Add<VoiceEmitter>("Voices", root.transform);
        logic.PausePanel = Add<Image>("PausePanel", root.transform);
        logic.PreResultsPanel = Add<Image>("PreResultsPanel", root.transform);
        logic.PreResultsPanelStateLabel = Add<Text>("PreResultsPanelStateLabel value", logic.PreResultsPanel.transform);
        logic.RewardPanel = Add<Image>("RewardPanel", root.transform);
        logic.RewardText = Add<Text>("RewardText value", logic.RewardPanel.transform);
        logic.RewardText2 = Add<Text>("RewardText2 value", logic.RewardPanel.transform);
        logic.IngameMessage = Add<Image>("IngameMessage", root.transform);
        logic.IngameMessageText = Add<Text>("IngameMessageText value", logic.IngameMessage.transform);
        logic.CompassPanel = Add<Image>("CompassPanel", hud.transform);
        logic.DistanceLabel = Add<Text>("DistanceLabel value", logic.CompassPanel.transform);
        Fill(logic, 3);
        logic.Rescue.onClick.AddListener(() => logic.PlayerVehicle.Rescue());
        foreach (Component panel in new Component[] { logic.ResultsPanel, logic.IngameMessage, logic.WrongCheckpoint, logic.CompassPanel })
            panel.gameObject.SetActive(false);
        SoundManagerObject("event:/Music/Race1", "event:/Music/Race2");
    }

    /// <summary>What a vehicle prefab needs to race: its camera, the compass arrow and the motor sound.</summary>
    static void VehicleExtras(GameObject car, CarControl control)
    {
        car.tag = "Player";
        control.FMOD_event = "event:/CarSounds/Motor";
        GameObject camera = Make("CarCamera", car.transform, typeof(CarCamera));
        Make("hoodcam", camera.transform).transform.localPosition = new Vector3(0f, 1.2f, 0.5f);
        Make("roofcam", camera.transform).transform.localPosition = new Vector3(0f, 2f, -0.5f);
        camera.SetActive(false);
        Make("Arrow", car.transform);
    }
}
