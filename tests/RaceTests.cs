using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RaceTests
{
    /// <summary>A quick race on GreenFields through the menus, the garage and the loading screen, racing after the countdown.</summary>
    static GameLogic QuickRace(GameMode mode, string setup = "")
    {
        // the menu starts at Jam and goes round the modes one click at a time
        string modes = string.Concat(Enumerable.Repeat("click QuickRace.OnGameModeChange 1 ", ((int)mode + 5) % 6));
        GameLogic logic = Play.QuickRace(modes + setup, 3f);
        Assert.Equal(mode, GameSettings.Instance.GameMode);
        Assert.Equal(GameState.Racing, logic.GameState);
        return logic;
    }

    /// <summary>A career event through the career menu with the coins it asks, racing after the countdown.</summary>
    static GameLogic CareerEvent(int index, int coins)
    {
        Play.Start();
        Play.Steps("click LanguageSelector.OnSelect click MenuLogic.OnBackMenu");
        PlayerProfile.Instance.CareerStageUnlocked = index;
        PlayerProfile.Instance.LastPlayedCareerLevel = index;
        PlayerProfile.Instance.Coins = coins;
        Play.Steps("click MenuLogic.OnShowMenu CareerMenu wait 0.1 click Career.OnNext MenuLogic click Garage.OnStart " +
            "click MenuLogic.OnStartGame wait 1 wait 3");
        Assert.Equal(GameState.Racing, GameLogic.Instance.GameState);
        return GameLogic.Instance;
    }

    /// <summary>Places the player's car on the spot, as if driven there, for two frames.</summary>
    static void Pass(Transform spot)
    {
        Transform car = GameLogic.Instance.PlayerVehicle.transform;
        car.position = spot.position + Vector3.up;
        car.GetComponent<Rigidbody>().velocity = Vector3.zero;
        PlayerLoop.Frame();
        PlayerLoop.Frame();
    }

    static void PassLap(List<CheckPoint> checkpoints, int from = 0)
    {
        for (int i = from; i <= checkpoints.Count; i++)
            Pass(checkpoints[i % checkpoints.Count].transform);
    }

    /// <summary>The results once shown, three seconds after the end: each row as "place name value".</summary>
    static string[] Results()
    {
        if (!GameLogic.Instance.ResultsPanel.gameObject.activeSelf && !GameLogic.Instance.RewardPanel.gameObject.activeSelf)
            Play.Steps("wait 3.1");
        Assert.True(GameLogic.Instance.ResultsPanel.gameObject.activeSelf || GameLogic.Instance.RewardPanel.gameObject.activeSelf);
        return GameLogic.Instance.resultsPositionLabels.Where(l => l.gameObject.activeSelf)
            .Select(l => l.Position.text + " " + l.Name.text + " " + l.Value.text).ToArray();
    }

    static bool Stars(int row, int count)
    {
        return Enumerable.Range(0, 3).All(i => Play.Find("ResultsRow" + row + "/Star" + (i + 1)).activeSelf == i < count);
    }

    // --- each mode played to its results ---

    [Fact]
    public void CareerRacePaysTheRewardKeepsTheStarsUnlocksTheNextEventAndRestartsForTheEntryFee()
    {
        CareerSettings.sCareerEvent loop = CareerSettings.Instance.Career[2];
        GameLogic logic = CareerEvent(2, loop.EventPrize);
        Assert.Equal(0, PlayerProfile.Instance.Coins);
        Assert.Equal(loop._Opponents.Length + 1, logic.vehicles.Count);
        var race = logic.GetComponent<GameModeCircuitRace>();
        PassLap(race.Checkpoints);
        PassLap(race.Checkpoints, 1);
        Results();

        // the maps the event unlocks come first, the last one first, then the results
        Assert.Contains("RewardText value: Hawaii", Play.Screen());
        Play.Steps("click GameLogic.OnRewardNextButton");
        Assert.Contains("RewardText value: Autumn", Play.Screen());
        Play.Steps("click GameLogic.OnRewardNextButton wait 0.6");
        Assert.True(logic.ResultsPanel.gameObject.activeSelf);
        Assert.StartsWith("1. Player", Results()[0]);
        Assert.True(Stars(0, 3) && Stars(1, 2));
        Assert.Equal("$" + loop.Rewards.first, logic.ResultsCareerRewardText.text);
        Assert.False(logic.ResultsCareerRewardDoubler.gameObject.activeSelf);
        Assert.Equal(loop.Rewards.first, PlayerProfile.Instance.Coins);
        Assert.Equal(3, PlayerProfile.Instance.GetRewardForCareerEvent(2));
        Assert.Equal(3, PlayerProfile.Instance.CareerStageUnlocked);
        Assert.Contains("Autumn", PlayerProfile.Instance.UnlockedContent);

        Play.Steps("click GameLogic.OnRestart true wait 0.6");
        Assert.Equal(loop.Rewards.first - loop.EventPrize, PlayerProfile.Instance.Coins);
        Assert.Equal(GameState.Starting, logic.GameState);
        Assert.False(logic.ResultsPanel.gameObject.activeSelf);
        Assert.All(logic.vehicles, v => Assert.Equal(0, v.currentLap));
    }

    [Fact]
    public void CircuitRaceCountsLapsToTheFinishAndListsPlacesAndTimes()
    {
        GameLogic logic = QuickRace(GameMode.Race, "click QuickRace.OnLengthChange 1");
        Assert.Equal(2, GameSettings.Instance.laps);
        var race = logic.GetComponent<GameModeCircuitRace>();
        Pass(race.Checkpoints[0].transform);
        Assert.Equal(new[] { false, true, true, false }, race.Checkpoints.Take(4).Select(c => c.particles[0].gameObject.activeSelf));
        PassLap(race.Checkpoints, 1);
        Assert.Equal("Laps: 2/2", logic.TopInfoLabel.text);
        Assert.Contains("IngameMessageText value: FINAL LAP", Play.Screen());
        PassLap(race.Checkpoints, 1);
        string[] rows = Results();
        Assert.Equal(4, rows.Length);
        Assert.Matches(@"^1\. Player 00:0\d\.\d{3}$", rows[0]);
        Assert.StartsWith("2. ", rows[1]);
        Assert.True(Stars(0, 0));
        Assert.Equal(1, PlayerProfile.Instance.RacesWon);
    }

    [Fact]
    public void AToBRaceShowsTheProgressAndEndsAfterOnePass()
    {
        GameLogic logic = QuickRace(GameMode.ABRace);
        var race = logic.GetComponent<GameModeABRace>();
        for (int i = 0; i < 3; i++)
            Pass(race.Checkpoints[i].transform);
        int progress = int.Parse(logic.TopInfoLabel.text.TrimEnd('%'));
        Assert.InRange(progress, 30, 70);
        for (int i = 3; i < race.Checkpoints.Count; i++)
            Pass(race.Checkpoints[i].transform);
        Assert.StartsWith("1. Player", Results()[0]);
        Assert.Equal("100%", logic.TopInfoLabel.text);
    }

    [Fact]
    public void CareerKnockoutOutsTheLastCarOfALapAndItsWinnerGoesOnToTheCredits()
    {
        int last = CareerSettings.Instance.Career.Length - 1;
        GameLogic logic = CareerEvent(last, CareerSettings.Instance.Career[last].EventPrize);
        var race = logic.GetComponent<GameModeKnockout>();
        Assert.Equal(logic.vehicles.Count - 1, GameSettings.Instance.laps);
        PassLap(race.Checkpoints);
        PassLap(race.Checkpoints, 1);
        for (int i = 0; i < 90 * 5 && !logic.vehicles.Any(v => v.KnockedOut); i++)
            Play.Steps("wait 0.2");
        Driver knocked = logic.vehicles.Single(v => v.KnockedOut);
        Assert.Equal(1, knocked.currentLap);
        Assert.True(logic.vehicles.Where(v => v != knocked).All(v => v.currentLap == 2 || v == logic.PlayerVehicle));
        Assert.Contains("Value value: KO", Play.Screen());
        while (logic.PlayerVehicle.currentLap <= GameSettings.Instance.laps)
            PassLap(race.Checkpoints, 1);
        string[] rows = Results();
        Assert.Equal("1. Player WINNER", rows[0]);
        Assert.Equal("KO", rows[rows.Length - 1].Split(' ').Last());

        while (logic.RewardPanel.gameObject.activeSelf)
            Play.Steps("click GameLogic.OnRewardNextButton wait 0.6");
        Play.Steps("click GameLogic.OnMenu wait 0.6 wait 0.6");
        Assert.Contains("GameOverPanel", Play.Screen());
    }

    [Fact]
    public void JamGateMovesOnAndTheFirstToTheTargetWins()
    {
        GameLogic logic = QuickRace(GameMode.Jam, "click QuickRace.OnLengthChange -1");
        Assert.Equal(5, GameSettings.Instance.targetScore);
        Gate gate = logic.GetComponent<GameModeJam>().gate;
        for (int i = 0; i < 5; i++)
        {
            Vector3 at = gate.transform.position;
            Pass(gate.transform);
            Assert.True(i == 4 || gate.transform.position != at);
        }
        Assert.Equal("1. Player 5", Results()[0]);
        Assert.Equal(5, PlayerProfile.Instance.GatesCollected);
    }

    [Fact]
    public void CollectorPinsMoveOnOncePickedAndTheFirstToTheTargetWins()
    {
        GameLogic logic = QuickRace(GameMode.Collector, "click QuickRace.OnLengthChange -1");
        Assert.Equal(15, UnityEngine.Object.FindObjectsOfType<Collectible>().Length);
        for (int i = 0; i < 5; i++)
        {
            Transform pin = logic.PlayerVehicle.Target;
            Vector3 at = pin.position;
            Pass(pin);
            Assert.True(i == 4 || pin.position != at);
        }
        Assert.Equal("1. Player 5", Results()[0]);
        Assert.Equal(5, PlayerProfile.Instance.PinsCollected);
    }

    // --- the rules ---

    [Fact]
    public void RaceCountsCheckpointsOnlyInTheirOrderAndALapAtTheStartLine()
    {
        GameLogic logic = QuickRace(GameMode.Race);
        var race = logic.GetComponent<GameModeCircuitRace>();
        var cps = race.Checkpoints;
        Driver player = logic.PlayerVehicle, ai = logic.vehicles[0];
        race.OnVehicleHitCheckPointTrigger(cps[1], player);
        Assert.Equal(0, player.Score);
        Assert.True(logic.WrongCheckpoint.gameObject.activeSelf);
        race.OnVehicleHitCheckPointTrigger(cps[0], player);
        race.OnVehicleHitCheckPointTrigger(cps[0], player);
        Assert.Equal((1, 1), (player.Score, player.currentLap));
        Assert.Same(cps[1].transform, player.Target);

        // an AI round first finishes first, and drives on out of the race
        for (int i = 0; i <= cps.Count; i++)
            race.OnVehicleHitCheckPointTrigger(cps[i % cps.Count], ai);
        Assert.Equal((2, 1, false), (ai.currentLap, ai.RacePosition, ai.isRacing));
        Assert.Equal(GameState.Racing, logic.GameState);
        for (int i = 1; i <= cps.Count; i++)
            race.OnVehicleHitCheckPointTrigger(cps[i % cps.Count], player);
        Assert.Equal(2, player.RacePosition);
        string[] rows = Results();
        Assert.StartsWith("1. " + ai.identifier + " ", rows[0]);
        Assert.StartsWith("2. Player ", rows[1]);
    }

    [Fact]
    public void DistanceTraveledGrowsOverTheWayBackToTheLineAndOnIntoTheNextLap()
    {
        GameLogic logic = QuickRace(GameMode.Race, "click QuickRace.OnLengthChange 1");
        List<CheckPoint> cps = logic.GetComponent<GameModeCircuitRace>().Checkpoints;
        Driver player = logic.PlayerVehicle;
        for (int i = 0; i < cps.Count; i++)
            Pass(cps[i].transform);
        Vector3 last = cps[cps.Count - 1].transform.position, line = cps[0].transform.position;
        var way = new List<float>();
        foreach (float f in new[] { 0.3f, 0.6f, 0.9f })
        {
            player.transform.position = last + (line - last) * f + Vector3.up * 20f;
            PlayerLoop.Frame();
            way.Add(player.DistanceTraveled);
        }
        Pass(cps[0].transform);
        way.Add(player.DistanceTraveled);
        Assert.True(way[0] > 0.8f && way[2] < 1f, string.Join(" ", way));
        Assert.Equal(way.OrderBy(d => d), way);
    }

    [Fact]
    public void KnockoutOutsTheLastCarOnceAllOthersAreALapAheadAndThePlayerOutEndsTheRace()
    {
        GameLogic logic = QuickRace(GameMode.Knockout);
        var race = logic.GetComponent<GameModeKnockout>();
        Driver player = logic.PlayerVehicle;
        Driver[] ai = logic.vehicles.Where(v => v != player).ToArray();
        Action<Driver> round = d =>
        {
            for (int i = 1; i <= race.Checkpoints.Count; i++)
                race.OnVehicleHitCheckPointTrigger(race.Checkpoints[i % race.Checkpoints.Count], d);
        };
        foreach (Driver d in logic.vehicles)
            race.OnVehicleHitCheckPointTrigger(race.Checkpoints[0], d);
        round(player);
        round(ai[0]);
        Assert.DoesNotContain(logic.vehicles, v => v.KnockedOut);
        round(ai[1]);
        Assert.Equal(new[] { ai[2] }, logic.vehicles.Where(v => v.KnockedOut));

        round(ai[0]);
        Assert.Equal(GameState.Racing, logic.GameState);
        round(ai[1]);
        Assert.True(player.KnockedOut);
        Assert.Equal(GameState.Ending, logic.GameState);
        string[] rows = Results();
        Assert.Equal("3. Player KO", rows[2]);
        Assert.Equal("4. " + ai[2].identifier + " KO", rows[3]);
    }

    [Fact]
    public void JamRanksEqualScoresByWhoTookTheLastGateFirst()
    {
        GameLogic logic = QuickRace(GameMode.Jam, "click QuickRace.OnLengthChange -1");
        var jam = logic.GetComponent<GameModeJam>();
        Driver first = logic.vehicles[1], second = logic.vehicles[0];
        jam.OnVehicleHitGateTrigger(jam.gate, first);
        PlayerLoop.Frame();
        jam.OnVehicleHitGateTrigger(jam.gate, second);
        for (int i = 0; i < 5; i++)
            jam.OnVehicleHitGateTrigger(jam.gate, logic.PlayerVehicle);
        Assert.Equal(GameState.Ending, logic.GameState);
        Assert.Equal(new[] { "1. Player 5", "2. " + first.identifier + " 1", "3. " + second.identifier + " 1" }, Results().Take(3));
    }

    [Fact]
    public void CollectorListsEqualScoresByWhoPickedTheLastPinFirst()
    {
        GameLogic logic = QuickRace(GameMode.Collector);
        var collector = logic.GetComponent<GameModeCollector>();
        Collectible pin = UnityEngine.Object.FindObjectsOfType<Collectible>()[0];
        Driver first = logic.vehicles[2], second = logic.PlayerVehicle;
        collector.OnVehicleHitCollectibleTrigger(pin, first);
        PlayerLoop.Frame();
        Vector3 at = pin.transform.position;
        collector.OnVehicleHitCollectibleTrigger(pin, second);
        Assert.NotEqual(at, pin.transform.position);
        Play.Steps("wait 0.1");
        Assert.Equal(new[] { first.identifier + " 1", "Player 1" },
            logic.positionLabels.Take(2).Select(l => l.Name.text + " " + l.Value.text));
        Assert.Equal("Score: 1/10", logic.TopInfoLabel.text);
        logic.UpdatePositionsLabel();
        logic.UpdatePositionsLabel();
        Assert.Equal(logic.vehicles.Count, logic.Positions.Count);

        // a pin picked where the only place left for it is by the cars still moves there, and the game goes on
        Transform near = collector.Checkpoints.OrderBy(c => Vector3.Distance(c.position, second.transform.position)).First();
        collector.Checkpoints = new[] { near };
        Assert.True(System.Threading.Tasks.Task.Run(() => collector.OnVehicleHitCollectibleTrigger(pin, second)).Wait(10000));
        Assert.Equal(near.position.x, pin.transform.position.x);
    }

    [Fact]
    public void CareerStarsKeepTheBestPlaceAndMapsUnlockOnceTheirEventIsDone()
    {
        Play.Start();
        PlayerProfile p = PlayerProfile.Instance;
        p.SetRewardForCareerEvent(0, 2);
        p.SetRewardForCareerEvent(0, 1);
        p.SetRewardForCareerEvent(1, 3);
        Assert.Equal(new[] { 2, 3, 0 }, new[] { 0, 1, 2 }.Select(p.GetRewardForCareerEvent));

        var unlocked = p.UnlockItemsForCareerEvent(3);
        Assert.Equal(new[] { "map Autumn", "map Hawaii" }, unlocked.Select(u => u.Key + " " + u.Value));
        Assert.Contains("Hawaii", p.UnlockedContent);
        Assert.DoesNotContain("RedRock3", p.UnlockedContent);
        Assert.Empty(p.UnlockItemsForCareerEvent(3));
    }

    static float Level(DriverAI ai)
    {
        return (float)typeof(Driver).GetField("currentLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ai);
    }

    [Fact]
    public void CatchUpRaisesTheLevelOfAnAiBehindThePlayerAndLowersItAhead()
    {
        // by the score on the open modes: two gates of ten behind is a fifth of the race
        GameLogic logic = QuickRace(GameMode.Jam, "click QuickRace.OnDifficultyChange 1");
        var jam = logic.GetComponent<GameModeJam>();
        DriverAI ai = (DriverAI)logic.vehicles[0];
        Assert.Equal(3f, ai.baseLevel);
        jam.OnVehicleHitGateTrigger(jam.gate, logic.PlayerVehicle);
        jam.OnVehicleHitGateTrigger(jam.gate, logic.PlayerVehicle);
        Assert.Equal(3f + 0.2f * 12f, Level(ai), 3);
        for (int i = 0; i < 3; i++)
            jam.OnVehicleHitGateTrigger(jam.gate, ai);
        Assert.Equal(3f - 0.1f * 12f, Level(ai), 3);
        jam.OnVehicleHitGateTrigger(jam.gate, logic.PlayerVehicle);
        Assert.Equal(3f, Level(ai));

        // by the way driven on a track, never above the top level
        logic = QuickRace(GameMode.Race, "click QuickRace.OnDifficultyChange 1");
        ai = (DriverAI)logic.vehicles[0];
        logic.PlayerVehicle.DistanceTraveled = 0.6f;
        ai.DistanceTraveled = 0.5f;
        logic.GetComponent<CatchUp>().Refresh();
        Assert.Equal(3f + 0.1f * 12f, Level(ai), 3);
        ai.DistanceTraveled = 0f;
        logic.GetComponent<CatchUp>().Refresh();
        Assert.Equal(6f, Level(ai));
    }
}
