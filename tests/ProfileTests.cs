using UnityEngine;
using Xunit;

public class ProfileTests
{
    [Fact]
    public void ProfileSavedIsLoadedBackWithItsSettings()
    {
        Play.Start();
        PlayerProfile profile = PlayerProfile.Instance;
        profile.Coins = 1234;
        profile.UnlockedContent.Add("Hawaii");
        profile.MusicVolume = 0.25f;
        profile.SFXVolume = 0.5f;
        profile.Quality = QualityGame.QG_Low;
        profile.Save();

        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        PlayerProfile loaded = new PlayerProfile();
        loaded.Load();
        Assert.Equal(1234, loaded.Coins);
        Assert.Contains("Hawaii", loaded.UnlockedContent);
        Assert.Contains("GreenFields", loaded.UnlockedContent);
        Assert.Equal(0.25f, loaded.MusicVolume);
        Assert.Equal(0.5f, loaded.SFXVolume);
        Assert.Equal(QualityGame.QG_Low, loaded.Quality);
        Assert.Equal(TerrainMeshResolution.Half, GameSettings.Instance.TerrainQuality);
        Assert.Equal("secret 4x4", PlayerProfile.Decrypt(PlayerProfile.Encrypt("secret 4x4")));
        Assert.Equal("36 km/h", loaded.GetSpeed(10f));
        Assert.Equal("10m", loaded.GetDistance(10f));
        loaded.MetricSystem = false;
        Assert.Equal("22 MPH", loaded.GetSpeed(10f));
        Assert.Equal("32ft", loaded.GetDistance(10f));
    }
}
