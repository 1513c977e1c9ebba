/*
 * Runs a collection mode where drivers score by touching collectibles that respawn at checkpoint
 * positions. On the Starting state, Reset spawns 15 collectibles once, subscribes to their hit
 * events and places each via TeleportCollectible, then hands targets to drivers that need a path;
 * LateUpdate repeats that targeting every Racing frame. A hit adds itemScore, moves the
 * collectible to a free checkpoint away from the cars and ends the game once any driver has
 * itemAmmount pickups. Update publishes scores to GameLogic, and the finder methods pick nearest
 * or unclaimed collectibles.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameModeCollector : MonoBehaviour 
{
	/// <summary>
	/// Number of pickups needed to win; also the CatchUp target score.
	/// </summary>
	public int itemAmmount;
	/// <summary>
	/// Points per pickup; the win check divides by it, so it must not be 0.
	/// </summary>
	public int itemScore;

	/// <summary>
	/// Spawn points for collectibles; must be a non-empty array before Reset runs, since
	/// TeleportCollectible indexes it.
	/// </summary>
	private Transform[] checkpoints; 
    private CatchUp catchUp;
    float trackLength;

	public Transform[] Checkpoints
	{ 
		get{ return checkpoints; } 
		set{ checkpoints = value; } 
	}

	/// <summary>
	/// Filled by the first Reset only and kept across later resets.
	/// </summary>
	private List<Collectible> collectibles = new List<Collectible>();
    private List<KeyValuePair<Driver, float>> kvp = new List<KeyValuePair<Driver, float>>();

    void Awake()
    {
    }

    private void Start()
    {
        catchUp = gameObject.AddComponent<CatchUp>();
        catchUp.TargetScore = itemAmmount;
        catchUp.GatherAIs();
    }

    /// <summary>
    /// Squared distances give the same order as real ones without a square root; the list must not
    /// be empty because the search starts from element 0.
    /// </summary>
    public Transform FindNearest(Vector3 position)
    {
        float	closest = System.Single.MaxValue;
        Transform closestObject = collectibles[0].transform;
        for (int i = 0; i < collectibles.Count; i++)
        {
            float distance = (collectibles[i].transform.position - position).sqrMagnitude;
            if (distance < closest)
            {
                closest = distance;
                closestObject = collectibles[i].transform;
            }
        }
        return closestObject;
    }

    /// <summary>
    /// Picks the nearest collectible in front of tr, skipping any claimed by another driver that is
    /// closer to it than tr, and claims the result through nearestAI.
    /// </summary>
    public Transform FindBestCollectible(Transform tr)
    {
        float closest = System.Single.MaxValue;
        Collectible closestCollectible = null;
        for (int i = 0; i < collectibles.Count; i++)
        {
            Vector3 position = collectibles[i].transform.position - tr.position;
            if (collectibles[i].nearestAI != null && collectibles[i].nearestAI.transform != tr)
            {
                if (position.sqrMagnitude > (collectibles[i].nearestAI.transform.position - collectibles[i].transform.position).sqrMagnitude)
                {
                    continue;
                }
            }
            
            // A negative dot product with tr.forward means the collectible is behind tr.
            float distance = Vector3.Dot(position, tr.forward);
            if (distance < 0)
            {
                continue;
            }
            distance = position.sqrMagnitude;
            if (distance < closest)
            {
                closest = distance;
                closestCollectible = collectibles[i];
            }
        }
        // With no candidate, the driver is marked as having no collectible target and null is
        // returned.
        if (closestCollectible == null)
        {
            tr.GetComponent<Driver>().hasCollectibleTarget = false;
            return null;
        }
        else
        {
            // Taking a collectible claimed by another driver clears that driver's flag; if tr
            // already owns it nothing changes.
            if (closestCollectible.nearestAI != null && closestCollectible.nearestAI.transform != tr)
            {
                closestCollectible.nearestAI.hasCollectibleTarget = false;
                closestCollectible.nearestAI = tr.GetComponent<Driver>();
                closestCollectible.nearestAI.hasCollectibleTarget = true;
            }
            else if (closestCollectible.nearestAI == null)
            {
                closestCollectible.nearestAI = tr.GetComponent<Driver>();
                closestCollectible.nearestAI.hasCollectibleTarget = true;
            }
            return closestCollectible.transform;
        }
    }

    /// <summary>
    /// If the excluded transform is the only collectible, the starting value collectibles[0] is
    /// returned even though it is the excluded one.
    /// </summary>
    public Transform FindNearestExept(Vector3 position, Transform excluded)
    {
        float closest = System.Single.MaxValue;
        Transform closestObject = collectibles[0].transform;
        for (int i = 0; i < collectibles.Count; i++)
        {
            if (collectibles[i].transform == excluded)
            {
                continue;
            }
            float distance = (collectibles[i].transform.position - position).sqrMagnitude;
            if (distance < closest)
            {
                closest = distance;
                closestObject = collectibles[i].transform;
            }
        }
        return closestObject;
    }

    private void Reset()
    {
        if (collectibles.Count == 0)
        {
            // A zero x and z offset between the player area and the reference terrain is replaced
            // by minus half the terrain size, so spawn spots spread from minus to plus half the
            // size around the origin.
            Vector3 aux = GameLogic.Instance.TerrainManager.GetPlayerArea().transform.position - GameLogic.Instance.referenceTerrain.transform.position;
            Vector2 terrainSize = GameLogic.Instance.TerrainManager.TerrainSize;
            if (aux.x == 0 && aux.z == 0)
            {
                aux.x = -terrainSize.x / 2;
                aux.z = -terrainSize.y / 2;
            }
            // The random spawn spots are replaced right away, as TeleportCollectible moves each
            // new collectible onto a checkpoint.
            for (int i = 0; i < 15; i++)
            {
                Vector3 pos = new Vector3(Random.Range(0, terrainSize.x) + aux.x,0, Random.Range(0, terrainSize.y) + aux.z);

                // Each collectible comes from the Resources prefab named Collectible, placed at
                // terrain height.
                collectibles.Add((Instantiate(Resources.Load("Collectible", typeof(GameObject)), new Vector3(pos.x, GameLogic.Instance.TerrainManager.GetHeight(pos.x, pos.z), pos.z), new Quaternion()) as GameObject).GetComponent<Collectible>());
                collectibles[i].CollectibleHandler += OnVehicleHitCollectibleTrigger;
                TeleportCollectible(collectibles[i]);
            }
        }
        SetTargetToDrivers();
        if (catchUp != null)
            catchUp.Refresh();
    }

    private void Update()
    {
		// Scores keep being published after the game has Ended; only Paused stops it.
		if (GameLogic.Instance.GameState != GameState.Paused)
        {
            kvp.Clear();
            for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++)
            {
                kvp.Add(new KeyValuePair<Driver, float>(GameLogic.Instance.vehicles[i], GameLogic.Instance.vehicles[i].Score));
            }
            GameLogic.Instance.Positions = kvp;
        }
    }

    private void LateUpdate()
    {
        // Every Racing frame, drivers flagged need_path get a fresh nearest collectible.
        if (GameLogic.Instance.GameState == GameState.Racing)
        {
            SetTargetToDrivers();
        }
    }

    public void OnVehicleHitCollectibleTrigger(Collectible m, Driver driver) 
	{
        // Hits in any state other than Racing are ignored.
        if (GameLogic.Instance.GameState != GameState.Racing)
        {
            return;
        }
        driver.Score += itemScore;
        driver.lastPickupTime = Time.timeSinceLevelLoad;
        driver.Target = null;
        driver.hasCollectibleTarget = false;
        m.collider.enabled = false;
		TeleportCollectible(m);
        m.collider.enabled = true;
		
		bool gameover = false;
		for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) 
		{
			// Integer division counts whole pickups: with itemScore 10 and itemAmmount 5, a score
			// of 49 gives 4 and 50 gives 5, ending the game; the loop does not stop, so each
			// qualifying vehicle triggers GameOver and its sounds.
			if (GameLogic.Instance.vehicles[i].Score/itemScore >= itemAmmount) {
				GameLogic.Instance.GameOver();
				GameLogic.Instance.GUISounds.PlayEvent(65);
				GameLogic.Instance.Voices.PlayEvent(eVoices.Game_Over, 0.1f);
				gameover = true;
			}
		}
		
		if (!gameover)
		{
			if (GameLogic.Instance.PlayerVehicle == driver)
			{
                // The integer overload excludes the upper bound, so r is 0 to 4 and each of the
                // five voice lines is equally likely; 0 falls to default.
                int r = Random.Range(0, 5);
                switch (r)
                {
                    case 4: 
                        GameLogic.Instance.Voices.PlayEvent(eVoices.Waoh, 0.1f);
                        break;
                    case 3:
                        GameLogic.Instance.Voices.PlayEvent(eVoices.Awesome, 0.1f);
                        break;
                    case 2:
                        GameLogic.Instance.Voices.PlayEvent(eVoices.Cool, 0.1f);
                        break;
                    case 1:
                        GameLogic.Instance.Voices.PlayEvent(eVoices.Great, 0.1f);
                        break;
                    default:
                        GameLogic.Instance.Voices.PlayEvent(eVoices.Item_Found, 0.1f);
                        break;
                }
				GameLogic.Instance.GUISounds.PlayEvent(35);
			}
		}
        catchUp.Refresh();
	}

	public void OnGameStateChanged(GameState state) 
	{
		switch (state) 
		{
		case GameState.Ending:
               // Ending stops every driver from racing.
               for (int q = 0; q < GameLogic.Instance.vehicles.Count; q++)
                    GameLogic.Instance.vehicles[q].isRacing = false;
		        break;
            case GameState.Ended:
		        break;
		    case GameState.Running:
		        break;
            case GameState.Starting:
                Reset();
                break;
		}
	}

    /// <summary>
    /// Finds the collectible with the smallest straight-line distance, skipping null entries; index
    /// stays 0 when none is nearer, so the list must not be empty.
    /// </summary>
    private void SetTargetToDriver(Driver driver)
    {
        int index = 0;
		float nearest = float.MaxValue;
		for(int i = 0; i < collectibles.Count; i++)
		{
			if (collectibles[i] == null) continue;
			float dist = Vector3.Distance(driver.transform.position, collectibles[i].transform.position);
			if(dist < nearest)
			{
				nearest = dist;
				index = i;
			}	
		}
		
        // Human drivers get the transform as Target, computer drivers are cast to DriverAI and
        // given the collectible, and any other driver type gets nothing.
        if (driver.getType() == DriverType.Human) 
        {
            driver.Target = collectibles[index].transform;
        } else if (driver.getType() == DriverType.Computer)
        {
            ((DriverAI)driver).SetCollectible(collectibles[index]);
        }
    }

	private void SetTargetToDrivers()
	{
        for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++)
        {
            if (GameLogic.Instance.vehicles[i].GetComponent<Driver>().need_path)
            {
                SetTargetToDriver(GameLogic.Instance.vehicles[i]);
            }
        }
	}

	/// <summary>
	/// Draws random checkpoints until one is free of collectibles, differs from c's current
	/// position in both x and z, and lies at least 50 units from every vehicle; after more than ten
	/// draws per checkpoint the last draw is used unchecked.
	/// </summary>
	private void TeleportCollectible(Collectible c)
	{
        bool teleportated = false;
        Transform tr;
        int tries = 0;
        do
        {
            tr = checkpoints[Random.Range(0, checkpoints.Length)];
            if (++tries > checkpoints.Length * 10)
            {
                break; // no free checkpoint away from the cars: take this one
            }

            bool occupied = false;
            for (int i = 0; i < collectibles.Count; i++)
            {
                // A spot is occupied when any collectible, c included, has the same x and z;
                // height is ignored.
                if ((tr.position.x == collectibles[i].transform.position.x) && (tr.position.z == collectibles[i].transform.position.z))
                {
                    occupied = true;
                    break;
                }
            }

            if (occupied)
            {
                Debug.Log("Tried to spawn in another collectible!");
                // continue in a do-while jumps to the loop test, and teleportated is still false,
                // so another checkpoint is drawn.
                continue;
            }

            if ((tr.position.x != c.transform.position.x) && (tr.position.z != c.transform.position.z))
		    {
			    teleportated = true;
		    }
		    if (teleportated)
            {
                for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++)
                {
                    if (Vector3.Distance(tr.position, GameLogic.Instance.vehicles[i].transform.position) < 50.0f)
                    {
                        teleportated = false;
                        break;
                    }
                }
            }
        } while (!teleportated);
        // Height comes from the terrain at the chosen x and z, not from the checkpoint.
        c.transform.position = new Vector3(tr.position.x, GameLogic.Instance.TerrainManager.GetHeight(tr.position.x, tr.position.z), tr.position.z);
	}

    /// <summary>
    /// Returns the first vehicle with the highest score, so ties go to the lower index; an empty
    /// vehicle list gives 0.
    /// </summary>
    private int getLeadingCarIndex()
    {
        int index = 0;
        int highestScoreYet = -1;
        for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++)
        {
            if (GameLogic.Instance.vehicles[i].Score > highestScoreYet)
            {
                index = i;
                highestScoreYet = GameLogic.Instance.vehicles[i].Score;
            }
        }
        return index;
    }
}
