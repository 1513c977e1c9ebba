using System.Linq;
using UnityEngine;
using Xunit;

public class SessionTests
{
    [Fact]
    public void RaceSessionCountsDownPausesResumesChangesCameraAndGoesBackToTheMenu()
    {
        GameLogic logic = Play.QuickRace("click QuickRace.OnGameModeChange -1", 0f);
        Assert.Equal("GreenFields", Application.loadedLevelName);
        Assert.Equal(GameState.Starting, logic.GameState);
        Assert.Contains("CountDownPanel", Play.Screen());

        Play.Steps("wait 5");
        Assert.Equal(GameState.Racing, logic.GameState);
        Assert.Contains(FMOD.Studio.System.Instances, e => e.Path == "event:/VoiceOver" && e.StartCount > 0);
        // the race's music: after the menu's second track, the pool's next one, picked once, at the music volume
        FMOD.Studio.EventInstance music = FMOD.Studio.System.Instances.Single(e => e.Path.StartsWith("event:/Music/Race") && !e.Released);
        Assert.Equal("event:/Music/Race1", music.Path);
        Assert.Equal(0, PlayerProfile.Instance.LastTrackIndex);
        Assert.Equal(PlayerProfile.Instance.MusicVolume, music.Volume);
        Assert.Matches("Speed value: [1-9][0-9]* km/h", Play.Screen());

        Play.Steps("click GameLogic.OnPause");
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("PausePanel", Play.Screen());
        Assert.False(InputManager.Instance.InputHolder.activeSelf);
        Vector3 paused = logic.PlayerVehicle.transform.position;
        Play.Steps("wait 1");
        Assert.Equal(paused, logic.PlayerVehicle.transform.position);
        Play.Steps("key Escape wait 1");
        Assert.Equal(GameState.Racing, logic.GameState);
        Assert.DoesNotContain("PausePanel", Play.Screen());

        CarCamera camera = logic.PlayerVehicle.GetComponentInChildren<CarCamera>();
        CarCamera.CameraType before = camera.Type;
        Play.Steps("click GameLogic.OnCameraChange");
        Assert.NotEqual(before, camera.Type);

        Play.Steps("click GameLogic.OnMenu wait 2");
        Assert.Equal("MenuScene", Application.loadedLevelName);
        Assert.True(Play.Find("QuickRaceMenu").activeSelf);
    }
}
