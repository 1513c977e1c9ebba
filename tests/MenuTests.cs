using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    static void ToMainMenu()
    {
        Play.Start();
        Play.Steps("click LanguageSelector.OnSelect click MenuLogic.OnBackMenu");
    }

    [Fact]
    public void MainMenuOpensEachMenuGoesBackAndStartsTheGame()
    {
        ToMainMenu();
        MenuLogic logic = Play.Script<MenuLogic>();
        Assert.Equal("Menu/bg01", logic.BG_Image.sprite.name);
        foreach (GameObject menu in new[] { logic.OptionsMenu, logic.CarrerMenu, logic.QuickRaceMenu, logic.CreditsMenu })
        {
            Play.Steps("click MenuLogic.OnShowMenu " + menu.name);
            Assert.True(menu.activeSelf);
            Assert.False(logic.MainMenu.activeSelf);
            Play.Steps("key Escape");
            Assert.True(logic.MainMenu.activeSelf);
            Assert.False(menu.activeSelf);
        }
        Play.Steps("click MenuLogic.OnGetMore wait 0.2 click MenuLogic.OnStartGame wait 1");
        Assert.Contains("Flurry event: Show More Games", Play.Log.ToString());
        Assert.Equal(GameSettings.Instance.mapPath, Application.loadedLevelName);
        Assert.Equal(1, GameSettings.Instance.lastMenuImage);

        // back in the menu, it asks for an interstitial and shows the next background
        PlayerLoop.LoadScene("MenuScene");
        PlayerLoop.Frame();
        Assert.Contains("load interstitial -> False", Play.Log.ToString());
        Assert.Equal("Menu/bg02", Play.Script<MenuLogic>().BG_Image.sprite.name);
    }

    [Fact]
    public void FirstStartOpensTheLanguageSelectorAndSwitchingRelabelsAndIsSaved()
    {
        Play.Start();
        Assert.True(Play.Find("LanguageSelectorMenu").activeSelf);
        Assert.False(Play.Find("BottomLeftButton").activeSelf);
        Play.Steps("click LanguageSelector.SwitchLanguage 1 click LanguageSelector.OnSelect");
        Assert.Contains("language.title: SPRACHE", Play.Screen());
        Play.Start(Play.Prefs);
        Assert.Equal("de", PlayerProfile.Instance.Locale);
        Assert.True(Play.Find("MainMenu").activeSelf);
        Assert.Contains("button.career: KARRIERE", Play.Screen());
    }

    [Fact]
    public void OptionsChangeTheProfileAndAreSaved()
    {
        ToMainMenu();
        Play.Steps("click MenuLogic.OnShowMenu OptionsMenu");
        Play.Steps("slide SFX 0.3 slide Music 0.2 slide MetricSystem 1 slide BrakeAssist 3 slide Quality 1 click Options.OnControl click Options.OnBack");
        Assert.Contains("RMSliderButtonText value: MPH", Play.Screen());
        Assert.Contains("BASliderButtonText value: HIGH", Play.Screen());
        Assert.Equal(TerrainMeshResolution.Half, GameSettings.Instance.TerrainQuality);

        Play.Start(Play.Prefs);
        PlayerProfile p = PlayerProfile.Instance;
        Assert.Equal(0.3f, p.SFXVolume);
        Assert.Equal(0.2f, p.MusicVolume);
        Assert.False(p.MetricSystem);
        Assert.Equal(3f, p.BrakeOnSteer);
        Assert.Equal(QualityGame.QG_Low, p.Quality);
        Assert.Equal(InputType.GyroTouchGas, p.InputType);

        Play.Steps("click MenuLogic.OnShowMenu OptionsMenu click Options.OnReset");
        Assert.Equal(InputType.TouchAutoGas, PlayerProfile.Instance.InputType);
        Assert.True(PlayerProfile.Instance.MetricSystem);
    }

    [Fact]
    public void ControlSchemeCyclesThroughAllFourAndWraps()
    {
        ToMainMenu();
        Play.Steps("click MenuLogic.OnShowMenu OptionsMenu");
        var seen = Enumerable.Range(0, 4).Select(i =>
        {
            Play.Steps("click Options.OnControl");
            return PlayerProfile.Instance.InputType;
        }).ToList();
        Assert.Equal(new[] { InputType.GyroTouchGas, InputType.GyroAutoGas, InputType.TouchAll, InputType.TouchAutoGas }, seen);
        Assert.True(Play.Find("TouchAuto").activeSelf);
        Assert.False(Play.Find("TiltAuto").activeSelf);
        Assert.False(Play.Find("TiltScreen").activeSelf);
    }

    [Fact]
    public void GarageBrowsesCarsAndBuysWithCoinsThroughTheDialog()
    {
        ToMainMenu();
        PlayerProfile.Instance.Coins = 2600;
        Play.Steps("click MenuLogic.OnShowMenu GarageMenu wait 0.1 click Garage.OnChangeCar 1 wait 0.1");
        Assert.Contains("TopLabel value: Pickup", Play.Screen());
        Assert.False(GameObject.FindObjectOfType<CarParticleControl>().GetComponentInChildren<ParticleSystem>().enableEmission);
        Assert.True(Play.Find("GarageMenu/Lock").activeSelf);
        Play.Steps("click Garage.OnBuyCar");
        Assert.Contains("Title value: BUY PICKUP", Play.Screen());
        Play.Steps("click Dialog.OnOK");
        Assert.False(Play.Find("GarageMenu/Lock").activeSelf);
        Assert.Equal(600, PlayerProfile.Instance.Coins);
        Assert.Contains("Vehicles/CustomPickup", PlayerProfile.Instance.UnlockedContent);

        // a paint job of 500, then one of 750 with too few coins left
        Play.Steps("click Garage.OnBuyPaintJob 1 click Dialog.OnOK click Garage.OnChangePaint 1");
        Assert.Equal(100, PlayerProfile.Instance.Coins);
        Assert.Equal("Vehicles/Pickup/chassis_02", GameObject.FindObjectOfType<TextureChanger>().GetComponent<Renderer>().material.mainTexture.name);
        Assert.Equal(1, PlayerProfile.Instance.LastPainted[1]);
        Play.Steps("click Garage.OnBuyPaintJob 2");
        Assert.Contains("Message value: You don't have enough coins.", Play.Screen());
        Play.Steps("click Dialog.OnOK");
        Assert.Equal(100, PlayerProfile.Instance.Coins);

        Transform holder = Play.Find("CarHolder").transform;
        float before = holder.rotation.eulerAngles.y;
        Play.Steps("drag 3");
        Assert.NotEqual(before, holder.rotation.eulerAngles.y);
    }

    [Fact]
    public void UnlockingWithoutEnoughCoinsChangesNothing()
    {
        ToMainMenu();
        PlayerProfile p = PlayerProfile.Instance;
        p.Coins = 100;
        Assert.False(p.UnlockCar(1));
        Assert.False(p.UnlockPaintJob(0, 2));
        Assert.True(p.UnlockCar(0));
        Assert.Equal(100, p.Coins);
        Assert.DoesNotContain("Vehicles/CustomPickup", p.UnlockedContent);
        Assert.False(p.UnlockPaintJob(0, 9));
    }

    [Fact]
    public void CareerUnlocksTheNextEventAndPaysTheEntryFee()
    {
        ToMainMenu();
        CareerSettings.sCareerEvent second = CareerSettings.Instance.Career[1];
        Play.Steps("click MenuLogic.OnShowMenu CareerMenu wait 0.1 click Career.OnCareerEventChange 1");
        Assert.True(Play.Find("UnlockButton").activeSelf);
        Play.Steps("click Career.OnUnlock");
        Assert.Contains("Message value: You don't have enough coins.", Play.Screen());
        Play.Steps("click Dialog.OnOK click Career.OnNext MenuLogic");
        Assert.True(Play.Find("CareerMenu").activeSelf);
        Play.Steps("click Dialog.OnOK");

        PlayerProfile.Instance.Coins = second.UnlockPrize + second.EventPrize;
        Play.Steps("click Career.OnUnlock click Dialog.OnOK");
        Assert.Equal(1, PlayerProfile.Instance.CareerStageUnlocked);
        Assert.True(Play.Find("NextButton").activeSelf);
        Assert.Equal(second.EventPrize, PlayerProfile.Instance.Coins);
        Play.Steps("click Career.OnNext MenuLogic");
        Assert.Equal(0, PlayerProfile.Instance.Coins);
        Assert.True(Play.Find("GarageMenu").activeSelf);
        Assert.Equal(GameType.Career, GameSettings.Instance.GameType);
        Assert.Equal(second._GameMode, GameSettings.Instance.GameMode);
        Assert.Equal(second._Map, GameSettings.Instance.mapPath);

        // back from the garage gives the entry fee back
        Play.Steps("key Escape");
        Assert.Equal(second.EventPrize, PlayerProfile.Instance.Coins);
    }

    [Fact]
    public void CareerAndQuickRaceEachStartTheRaceTheyShowAfterTheOtherWasBrowsed()
    {
        ToMainMenu();
        CareerSettings.sCareerEvent first = CareerSettings.Instance.Career[0];
        PlayerProfile.Instance.Coins = 500;
        Play.Steps("click MenuLogic.OnShowMenu CareerMenu wait 0.1 key Escape click MenuLogic.OnShowMenu QuickRaceMenu wait 0.1 " +
            "click QuickRace.OnGameModeChange 1 click QuickRace.OnGameModeChange 1 click QuickRace.OnGameModeChange 1 key Escape " +
            "click MenuLogic.OnShowMenu CareerMenu wait 0.1 click Career.OnNext MenuLogic click Garage.OnStart click MenuLogic.OnStartGame wait 2");
        Assert.Equal(first._GameMode, GameSettings.Instance.GameMode);
        Assert.Equal(first._Map, Application.loadedLevelName);
        Assert.Equal(first._Opponents.Length + 1, GameLogic.Instance.vehicles.Count);
        Assert.DoesNotContain("Exception", Play.Log.ToString());

        // the career's Island Dash (A to B on the locked Hawaii) browsed, Quick Race shows and starts its own map
        ToMainMenu();
        Play.Steps("click MenuLogic.OnShowMenu QuickRaceMenu wait 0.1 click QuickRace.OnChangeMap 1 key Escape " +
            "click MenuLogic.OnShowMenu CareerMenu wait 0.1 click Career.OnCareerEventChange 4 key Escape click MenuLogic.OnShowMenu QuickRaceMenu wait 0.1");
        QuickRace quick = Play.Script<QuickRace>();
        Assert.Equal(Locale.Get("gamemode.AB RACE"), quick.GameModeText.text);
        Assert.Equal(Locale.Get("GreenFields"), quick.MapNameText.text);
        Play.Steps("click QuickRace.OnSelect click MenuLogic.OnShowMenu GarageMenu wait 0.1 click Garage.OnStart click MenuLogic.OnStartGame wait 2");
        Assert.Equal(GameMode.ABRace, GameSettings.Instance.GameMode);
        Assert.Equal("GreenFields", Application.loadedLevelName);
    }

    [Fact]
    public void QuickRaceCyclesItsSettingsAtBothEnds()
    {
        ToMainMenu();
        Play.Steps("click MenuLogic.OnShowMenu QuickRaceMenu wait 0.1");
        GameSettings s = GameSettings.Instance;
        Play.Steps("click QuickRace.OnGameModeChange -1");
        Assert.Equal(GameMode.Freeride, s.GameMode);
        Play.Steps("click QuickRace.OnGameModeChange -1");
        Assert.Equal(GameMode.ABRace, s.GameMode);
        Play.Steps("click QuickRace.OnGameModeChange 1");
        Assert.Equal(GameMode.Freeride, s.GameMode);
        Assert.False(Play.Find("DifficultyHolder").activeSelf);
        Play.Steps("click QuickRace.OnGameModeChange 1 click QuickRace.OnDifficultyChange -1");
        Assert.Equal(6f, s.difficulty);
        Play.Steps("click QuickRace.OnDifficultyChange 1");
        Assert.Equal(0f, s.difficulty);
        Play.Steps("click QuickRace.OnChangeMap -1");
        Assert.Equal("SandDunes", s.AllMaps[s.AllMaps.Length - 1].Id);
        Assert.True(Play.Find("QuickRaceMenu/Lock").activeSelf);
        Play.Steps("click QuickRace.OnInfo");
        Assert.Contains("Title value: LOCKED MAP", Play.Screen());
        Play.Steps("click Dialog.OnOK click QuickRace.OnChangeMap 1 click QuickRace.OnChangeMap 1 click QuickRace.OnSelect");
        Assert.Equal("GreenFields", s.mapPath);
        Assert.Equal(GameType.QUickRace, s.GameType);
    }

    [Fact]
    public void ShopPurchaseIsAnsweredUnpaid()
    {
        ToMainMenu();
        Play.Steps("click Header.OnShop");
        Assert.Contains("ShopPanel", Play.Screen());
        Assert.Contains("Prize0 value: 1000", Play.Screen());
        Play.Steps("click Shop.OnBuyPack 0");
        Assert.Equal(0, PlayerProfile.Instance.Coins);
        Assert.Contains("Title value: PURCHASE ERROR", Play.Screen());
        Play.Steps("click Dialog.OnOK");

        // a purchase the store says is paid brings the pack's coins and ends the ads
        InAppManager.Instance.NextResponse = PurchaseResponse.RESULT_OK;
        Play.Steps("click Shop.OnBuyPack 1 click Shop.OnBack click Header.OnSocialButton");
        Assert.Equal(0, PlayerProfile.Instance.ShowAds);
        Assert.Contains("Coins value: 0004000", Play.Screen());
        Assert.DoesNotContain("ShopPanel", Play.Screen());
    }

    [Fact]
    public void CreditsScrollAndShowTheGameOverPanelAfterTheCareer()
    {
        ToMainMenu();
        Play.Steps("click MenuLogic.OnShowMenu CreditsMenu");
        Transform panel = Play.Script<Credits>().panel.transform;
        float start = panel.localPosition.y;
        Play.Steps("wait 1");
        Assert.Equal(start + 70f, panel.localPosition.y, 1);
        Play.Steps("wait 22");
        Assert.InRange(panel.localPosition.y, start, start + 70f);
        Assert.False(Play.Find("Header").activeSelf);
        Play.Steps("key Escape");
        Assert.True(Play.Find("Header").activeSelf);

        GameSettings.Instance.lastEvent = GameSettings.LastEvent.Credits;
        Host.Start(Play.Prefs);
        Assert.Contains("GameOverPanel", Play.Screen());
        Play.Steps("click Credits.OnContinue wait 0.6");
        Assert.DoesNotContain("GameOverPanel", Play.Screen());
    }

    [Fact]
    public void LoadingShowsTheModeAQuoteAndATipEveryThirdLoad()
    {
        ToMainMenu();
        GameSettings.Instance.GameMode = GameMode.Race;
        GameSettings.Instance.mapPath = "NoSuchMap";
        for (int i = 0; i < 4; i++)
        {
            PlayerLoop.LoadScene("LoadingScene");
            PlayerLoop.Frame();
            Assert.Contains("RacePanel", Play.Screen());
            Assert.Contains(Play.Script<LoadingQuotes>().trackRace, q => Play.Screen().Contains("Quote value: " + q));
            Assert.Equal(i % 3 == 0, Play.Screen().Contains("Info value: Tip"));
        }
    }

    [Fact]
    public void MenuMusicPlaysTheNextTrackOfThePoolAtTheMusicVolumeAndButtonsClickAtTheEffectsVolume()
    {
        ToMainMenu();
        PlayerProfile.Instance.SFXVolume = 0.5f;
        Play.Steps("click MenuSound.PlayEvent 10");
        FMOD.Studio.EventInstance click = FMOD.Studio.System.Instances.Last(e => e.Path == "event:/GUI");
        Assert.True(click.Playing);
        Assert.Equal(0.5f, click.Volume);

        FMOD.Studio.EventInstance music = FMOD.Studio.System.Instances.Single(e => e.Playing && e.Path.StartsWith("event:/Music/"));
        Assert.Equal("event:/Music/Menu" + (PlayerProfile.Instance.LastTrackIndex + 1), music.Path);
        Assert.Equal(0.8f, music.Volume);
        PlayerProfile.Instance.MusicVolume = 0.4f;
        Play.Steps("wait 0.1");
        Assert.Equal(0.4f, music.Volume);

        int track = PlayerProfile.Instance.LastTrackIndex;
        PlayerLoop.LoadScene("MenuScene");
        PlayerLoop.Frame();
        Assert.True(music.Released);
        Assert.Equal((track + 1) % 3, PlayerProfile.Instance.LastTrackIndex);
        FMOD.Studio.EventInstance next = FMOD.Studio.System.Instances.Single(e => e.Playing && e.Path.StartsWith("event:/Music/"));
        Assert.Equal("event:/Music/Menu" + (PlayerProfile.Instance.LastTrackIndex + 1), next.Path);
    }

    [Fact]
    public void LocaleMarksAMissingKeyButNotAMissingValueKey()
    {
        Locale.Load("en");
        Assert.Equal("NO VALUE (no.such.key)", Locale.Get("no.such.key"));
        Assert.Equal("empty", Locale.Get("no.such.value"));
        Assert.Equal("GARAGE", Locale.Get("garage.title"));
    }
}
