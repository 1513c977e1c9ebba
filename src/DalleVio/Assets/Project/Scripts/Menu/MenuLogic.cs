/*
 * Runs the menu scene. Awake sets up in-app purchases, the locale, frame rate and screen sleep,
 * and Start opens the panel that matches GameSettings.Instance.lastEvent. Panels are navigated
 * with a stack in which only the top panel is active, and Escape goes back or quits from the main
 * menu. Each visit cycles the background image, and StartGame waits animTime, saves, frees memory
 * and loads "LoadingScene".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InvictusMoreGames;
using Analytics;

public class MenuLogic : MonoBehaviour
{
    public float animTime = 0.5f;

    bool animating = false;

    //Menu Elements
    public GameObject MainMenu;
    public GameObject LanguageSelectorMenu;
    public GameObject OptionsMenu;
    public GameObject CarrerMenu;
    public GameObject QuickRaceMenu;
    public GameObject GarageMenu;
    public GameObject CreditsMenu;
    public GameObject center;
    public GameObject map;

    public UnityEngine.UI.Image BG_Image;
    public UnityEngine.Sprite[] BG_Images;

    public UnityEngine.UI.Image MainMenuMask;

    Stack<GameObject> MenuStack = new Stack<GameObject>();

    bool wasCareer = false;
    bool sceneEnded = false;
    /// <summary>
    /// True while the locale is "undefined". Awake then skips loading the locale, and Start opens
    /// the language selector instead of the main menu.
    /// </summary>
    bool shouldstartWithLanguageSelector = false;

    public float CameraRotationSpeed = 10.0f;
    public float CameraHeight = 40.0f;
    public float shakeAmount = 1.0f;

    static System.Action<bool> ln;

    void Awake()
    {
        InAppManager.Instance.Init(ref Shop.SkusAndroid);
        Input.multiTouchEnabled = false;
        Time.timeScale = 1.0f;
        string locale = PlayerProfile.Instance.Locale;
        shouldstartWithLanguageSelector = locale.Equals("undefined");
        if(!this.shouldstartWithLanguageSelector)
        {
            Locale.Load(PlayerProfile.Instance.Locale);
        }

        gameObject.AddComponent<Localizer>();
        //Hack start: we set the menus' to active then back to false
        //this is neede so the components of the menus are on the scene
        MainMenu.SetActive(true);
        LanguageSelectorMenu.SetActive(true);
        OptionsMenu.SetActive(true);
        CarrerMenu.SetActive(true);
        QuickRaceMenu.SetActive(true);
        GarageMenu.SetActive(true);
        CreditsMenu.SetActive(true);
        //Hack end

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        Application.targetFrameRate = 30;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void Start()
    {
        // Start runs after every Awake in the scene, so all panels are hidden again here and only
        // the one chosen below becomes visible.
        MainMenu.SetActive(false);
        LanguageSelectorMenu.SetActive(false);
        OptionsMenu.SetActive(false);
        CarrerMenu.SetActive(false);
        QuickRaceMenu.SetActive(false);
        GarageMenu.SetActive(false);
        CreditsMenu.SetActive(false);
        wasCareer = GameSettings.Instance.lastEvent == GameSettings.LastEvent.Career;
        // A lastEvent value with no case shows no panel and leaves the stack empty.
        switch (GameSettings.Instance.lastEvent)
        {
            case GameSettings.LastEvent.Menu:
                OnShowMenu(shouldstartWithLanguageSelector ? LanguageSelectorMenu : MainMenu);
                break;
            case GameSettings.LastEvent.Career:
                OnShowMenu(CarrerMenu);
                break;
            case GameSettings.LastEvent.QuickRace:
                OnShowMenu(QuickRaceMenu);
                break;
            case GameSettings.LastEvent.Credits:
                OnShowMenu(CreditsMenu);
                break;
        }

        Resources.UnloadUnusedAssets();

        MainMenu.GetComponent<Animator>().SetTrigger("fadeinstart");

        SoundManager sm = GameObject.Find("soundmanager").GetComponent<SoundManager>();
        if (sm != null)
        {
            sm.PlayRandomMusicFromPool();
        }

        // Cycles backgrounds across visits. With 3 images, a stored 3 resets to 0, image 0 is
        // shown and 1 is stored for the next visit.
        if (GameSettings.Instance.lastMenuImage >= BG_Images.Length)
        {
            GameSettings.Instance.lastMenuImage = 0;
        }
        BG_Image.sprite = BG_Images[GameSettings.Instance.lastMenuImage];
        GameSettings.Instance.lastMenuImage++;

        // The very first launch only clears FirstStart, and later launches show an interstitial
        // when ShowAds is above 0.
        if (PlayerProfile.Instance.FirstStart)
            PlayerProfile.Instance.FirstStart = false;
        else
            if (PlayerProfile.Instance.ShowAds > 0)
            this.ShowInterstitial();
    }

    /// <summary>
    /// The ad is shown only if the load callback reports success.
    /// </summary>
    void ShowInterstitial()
    {
        AdvertManager.Instance.LoadInterstitial(
            (bool success) => { if (success) AdvertManager.Instance.ShowInterstitial(); }
        );
    }

    public GameObject CurrentMenu
    {
        get { return (MenuStack.Count > 0) ? MenuStack.Peek() : null; }
    }

    /// <summary>
    /// The first panel is pushed directly. After that, asking for the panel already on top does
    /// nothing, so the same panel is never stacked twice in a row; otherwise the top is hidden and
    /// the new panel shown and pushed.
    /// </summary>
    public void OnShowMenu(GameObject nextMenu)
    {
        if (nextMenu == null) return;
        if (MenuStack.Count > 0)
        {
            GameObject currentMenu = MenuStack.Peek();
            if (currentMenu != null && currentMenu != nextMenu)
            {
                currentMenu.SetActive(false);
                nextMenu.SetActive(true);

                MenuStack.Push(nextMenu);
            }
        }
        else
        {
            nextMenu.SetActive(true);
            MenuStack.Push(nextMenu);
        }
    }

    /// <summary>
    /// With two or more entries, the top is popped and the one beneath it shown. A lone non-main
    /// entry, such as CarrerMenu opened from lastEvent, is replaced by MainMenu, so going back
    /// always lands on the main menu; a lone MainMenu is left as it is.
    /// </summary>
    public void OnBackMenu()
    {
        int MenuStackCount = MenuStack.Count;
        if (MenuStackCount > 1)
        {
            GameObject currentMenu = MenuStack.Pop();
            GameObject nextMenu = MenuStack.Peek();
            if (nextMenu != null)
            {
                currentMenu.SetActive(false);
                nextMenu.SetActive(true);
            }
        }
        else if (MenuStackCount == 1 && MainMenu != MenuStack.Peek())
        {
            MenuStack.Pop().SetActive(false);
            MainMenu.SetActive(true);
            MenuStack.Push(MainMenu);
        }
    }

    void Update()
    {
        if (sceneEnded) return;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (MainMenu.active)
                Application.Quit();
            else
                OnBackMenu();
        }

        // At the target of 30 frames per second, this collects roughly once a second.
        if (Time.frameCount % 30 == 0)
            System.GC.Collect();
    }

    public void OnGetMore()
    {
        StartCoroutine(ShowMoreGames());
    }

    /// <summary>
    /// If the previous data download did not succeed, a new one is started before the panel is
    /// shown.
    /// </summary>
    IEnumerator ShowMoreGames()
    {
        MonoSingleton<Flurry>.Instance.LogEvent("Show More Games");
        yield return new WaitForSeconds(0.1f);

        if(!MoreGamesPanelController.Instance.isSuccessDataDonloaded()) 
        {
            MoreGamesPanelController.Instance.StartDataDownload();
        }
        MoreGamesPanelController.Instance.Show();
    }

    public void OnHelp()
    {
    }

    public void OnStartGame()
    {
        StartCoroutine(StartGame());
    }

    IEnumerator StartGame()
    {
        // Repeated taps during the wait are ignored while animating is true.
        if (!animating)
        {
            animating = true;
            yield return new WaitForSeconds(animTime);
            // Stops Update from handling Escape once the scene is about to change.
            sceneEnded = true;
            PlayerProfile.Instance.Save();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            animating = false;
            Application.LoadLevel("LoadingScene");
        }
    }
}
