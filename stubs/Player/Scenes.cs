// Stand-in for the game's Unity scenes and prefabs (engine scenes are not written as files here): the
// host builds, in code, the objects each scene needs, as plainly as the scripts allow.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public static void Register()
    {
        PlayerLoop.RegisterScene("MenuScene", MenuScene);
        PlayerLoop.RegisterScene("LoadingScene", LoadingScene);
        foreach (VehicleInfo car in GameSettings.Instance.AllVehicle)
        {
            PlayerLoop.RegisterPrefab(car.Id, () => Vehicle(car));
        }
        RegisterRace();
    }

    // --- building blocks ---

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        bool ui = components.Any(t => t.Namespace == "UnityEngine.UI");
        GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Make(name, parent, typeof(T)).GetComponent<T>();
    }

    /// <summary>Gives each unset inspector reference of the script a blank placeholder named after its field.</summary>
    static T Fill<T>(T script, int arrayLength = 6) where T : Component
    {
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            if (!typeof(UnityEngine.Object).IsAssignableFrom(type) || type.IsAbstract) continue;
            if (f.FieldType.IsArray)
            {
                Array a = f.GetValue(script) as Array;
                if (a != null && a.Length > 0) continue;
                a = Array.CreateInstance(type, arrayLength);
                for (int i = 0; i < arrayLength; i++) a.SetValue(Placeholder(f.Name + i, type, script.transform), i);
                f.SetValue(script, a);
            }
            else if ((UnityEngine.Object)f.GetValue(script) == null)
                f.SetValue(script, Placeholder(f.Name, type, script.transform));
        }
        return script;
    }

    static object Placeholder(string name, Type type, Transform parent)
    {
        // dynamic labels carry "value" in their names, so Localizer leaves them to their scripts
        if (type == typeof(Text)) name += " value";
        if (type == typeof(GameObject)) return Make(name, parent);
        if (type == typeof(Transform)) return Make(name, parent).transform;
        if (type == typeof(RectTransform)) return new GameObject(name, typeof(RectTransform)).transform.Reparent(parent);
        if (typeof(Component).IsAssignableFrom(type)) return Make(name, parent, type).GetComponent(type);
        UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
        asset.name = name;
        return asset;
    }

    static Transform Reparent(this Transform t, Transform parent)
    {
        t.SetParent(parent, false);
        return t;
    }

    static Slider Slider(string name, Transform parent, float min, float max, bool whole)
    {
        Slider s = Add<Slider>(name, parent);
        s.minValue = min;
        s.maxValue = max;
        s.wholeNumbers = whole;
        return s;
    }

    /// <summary>A label the script colours: a Text under an Image parent.</summary>
    static Text Label(string name, Transform parent)
    {
        return Add<Text>(name + " value", Make(name + "Plate", parent, typeof(Image)).transform);
    }

    static Text Title(string key, Transform parent) { return Add<Text>(key, parent); }

    static void Camera()
    {
        GameObject cam = Make("Main Camera", null, typeof(Camera));
        cam.tag = "MainCamera";
    }

    static void SoundManagerObject(params string[] music)
    {
        GameObject sm = Make("soundmanager", null, typeof(SoundManager), typeof(MusicEmitter));
        MusicEmitter emitter = sm.GetComponent<MusicEmitter>();
        emitter.FMOD_event = music;
        emitter.FMOD_event_parameter = "Intensity";
        emitter.enabled = false; // the SoundManager starts the music
    }

    // --- MenuScene ---

    static void MenuScene()
    {
        Camera();
        SoundManagerObject("event:/Music/Menu1", "event:/Music/Menu2", "event:/Music/Menu3");
        Add<MenuSound>("GUISounds", null);

        Header header = Add<Header>("Header", null);
        header.Coins = Add<Text>("Coins value", header.transform);
        header.Coins.gameObject.AddComponent<Animator>();
        GameObject shop = Make("ShopPanel", header.transform, typeof(Image), typeof(Shop));
        header.Shop = shop.GetComponent<Image>();
        Shop shopScript = shop.GetComponent<Shop>();
        shopScript.Items = Shop.SkusAndroid.Select((sku, i) => new ShopItem
        {
            Prize = 1000 * (i + 1) * (i + 1),
            PrizeLabel = Add<Text>("Prize" + i + " value", shop.transform),
            CurrencyLabel = Add<Text>("Currency" + i + " value", shop.transform)
        }).ToArray();
        shopScript.CurrencyPanel = Add<Image>("CurrencyPanel", shop.transform);
        Fill(header);

        Dialog dialog = Add<Dialog>("Dialog", null);
        dialog.DialogPanel = Add<Image>("DialogPanel", dialog.transform);
        dialog.buttonOK = Add<Button>("OK", dialog.DialogPanel.transform);
        dialog.buttonCancel = Add<Button>("Cancel", dialog.DialogPanel.transform);
        dialog.Title = Add<Text>("Title value", dialog.DialogPanel.transform);
        dialog.Message = Add<Text>("Message value", dialog.DialogPanel.transform);

        GameObject root = Make("MenuLogic", null);
        Title("menu.title", root.transform);
        GameObject main = Make("MainMenu", root.transform, typeof(Animator));
        Title("button.career", main.transform);
        Title("button.quickrace", main.transform);

        GameObject language = Make("LanguageSelectorMenu", root.transform, typeof(LanguageSelector));
        LanguageSelector selector = language.GetComponent<LanguageSelector>();
        selector.languageButtons = Enum.GetNames(typeof(Locales)).Select(l => Make(l, language.transform, typeof(Image), typeof(Button)).GetComponent<Button>()).ToArray();
        Title("language.title", language.transform);
        Make("BottomLeftButton", language.transform, typeof(Button));
        Fill(selector);

        GameObject options = Make("OptionsMenu", root.transform, typeof(Options));
        Options o = options.GetComponent<Options>();
        Title("options.title", options.transform);
        o.sfxSlider = Slider("SFX", options.transform, 0f, 1f, false);
        o.MusicSlider = Slider("Music", options.transform, 0f, 1f, false);
        o.VoiceSlider = Slider("Voice", options.transform, 0f, 1f, false);
        o.MetricSystemSwitch = Slider("MetricSystem", options.transform, 0f, 1f, true);
        o.TiltScreenSwitch = Slider("TiltScreen", options.transform, 0f, 1f, true);
        o.TiltScreenSensitivitySlider = Slider("TiltSensitivity", options.transform, 0.5f, 1.5f, false);
        o.BreakAssistSlider = Slider("BrakeAssist", options.transform, 0f, 3f, true);
        o.QualitySlider = Slider("Quality", options.transform, 1f, 4f, true);
        o.QualitySlider.value = 4f; // the scene keeps the default quality, so Options.Start moves it only after a choice
        // each slider calls its handler when moved, as the scene wires them
        o.sfxSlider.onValueChanged.AddListener(v => o.OnSoundVolume());
        o.MusicSlider.onValueChanged.AddListener(v => o.OnMusicVolume());
        o.VoiceSlider.onValueChanged.AddListener(v => o.OnVoiceVolume());
        o.MetricSystemSwitch.onValueChanged.AddListener(v => o.OnMetricSystem());
        o.TiltScreenSwitch.onValueChanged.AddListener(v => o.OnTilt());
        o.TiltScreenSensitivitySlider.onValueChanged.AddListener(v => o.OnSensitivity());
        o.BreakAssistSlider.onValueChanged.AddListener(v => o.OnBrakeAssist());
        o.QualitySlider.onValueChanged.AddListener(v => o.OnGraphicsQuality(true));
        o.ControlScheme = Add<Button>("ControlScheme", options.transform);
        foreach (string layout in new[] { "TiltManual", "TiltAuto", "TouchManual", "TouchAuto" })
            Make(layout, o.ControlScheme.transform, typeof(Image));
        o.RMSliderButtonText = Label("RMSliderButtonText", options.transform);
        o.TSSliderButtonText = Label("TSSliderButtonText", o.TiltScreenSwitch.transform);
        o.BASliderButtonText = Label("BASliderButtonText", options.transform);
        Fill(o, 4);

        GameObject career = Make("CareerMenu", root.transform, typeof(Career));
        Title("career.title", career.transform);
        Career careerScript = career.GetComponent<Career>();
        careerScript.RewardPlate = Add<Image>("RewardPlate", career.transform);
        Transform plate = careerScript.RewardPlate.transform;
        careerScript.RewardStars = new[] { Add<Image>("Star1", plate), Add<Image>("Star2", plate), Add<Image>("Star3", plate) };
        careerScript.Position = Add<Text>("Position value", plate);
        careerScript.PositionBASZ = Add<Text>("PositionBASZ value", plate);
        careerScript.GameModeIcon = Enum.GetNames(typeof(GameMode)).Select(m => Add<Image>(m + "Icon", career.transform)).ToArray();
        Fill(careerScript, 3);

        GameObject quick = Make("QuickRaceMenu", root.transform, typeof(QuickRace));
        Title("quickrace.title", quick.transform);
        QuickRace q = quick.GetComponent<QuickRace>();
        q.Lock = Add<Image>("Lock", quick.transform);
        q.LockEventImage = Add<Image>("LockEventImage", q.Lock.transform);
        q.LengthHolder = Make("LengthHolder", quick.transform);
        q.LengthText = Add<Text>("LengthText value", q.LengthHolder.transform);
        q.DifficultyHolder = Make("DifficultyHolder", quick.transform);
        q.DifficultyText = Add<Text>("DifficultyText value", q.DifficultyHolder.transform);
        q.OpponentsHolder = Make("OpponentsHolder", quick.transform);
        q.OpponentText = Add<Text>("OpponentText value", q.OpponentsHolder.transform);
        Fill(q, 7);

        GameObject garage = Make("GarageMenu", root.transform, typeof(Garage));
        Garage g = garage.GetComponent<Garage>();
        Title("garage.title", garage.transform);
        int paints = GameSettings.Instance.AllVehicle[0].paints.Length;
        g.CarHolder = Make("CarHolder", garage.transform).transform;
        g.Paint = new PaintButton[paints];
        g.BuyButtons = new Button[paints];
        for (int i = 0; i < paints; i++)
        {
            PaintButton paint = Add<PaintButton>("Paint" + i, garage.transform);
            paint.unavailable = Add<Image>("unavailable", paint.transform);
            paint.priceLabel = Add<Text>("priceLabel value", paint.unavailable.transform);
            g.Paint[i] = Fill(paint);
            g.BuyButtons[i] = Add<Button>("Buy" + i, garage.transform);
        }
        CarView view = Add<CarView>("CarView", garage.transform);
        view.center = g.CarHolder.gameObject;
        g.Lock = Add<Image>("Lock", garage.transform);
        g.LockText = Add<Text>("LockText value", g.Lock.transform);
        Fill(g);

        GameObject credits = Make("CreditsMenu", root.transform, typeof(Credits));
        Credits c = credits.GetComponent<Credits>();
        Title("credits.title", credits.transform);
        c.GameOver = Make("GameOverPanel", credits.transform);
        Title("credits.gameover", c.GameOver.transform);
        c.Header = header.gameObject;
        // the credits run 1600 beyond the view: they start over after some 23 s at 70 a second
        c.scrollrect = Add<ScrollRect>("scrollrect", credits.transform);
        ((RectTransform)c.scrollrect.transform).sizeDelta = new Vector2(1280f, 720f);
        c.panel = Add<Image>("panel", c.scrollrect.transform);
        c.panel.rectTransform.sizeDelta = new Vector2(1280f, 2320f);
        c.scrollrect.content = c.panel.rectTransform;
        c.scrollrect.verticalScrollbar = c.scrollbar = Add<Scrollbar>("scrollbar", credits.transform);
        Fill(c).scrollbar.value = 1f;

        MenuLogic logic = root.AddComponent<MenuLogic>();
        logic.MainMenu = main;
        logic.LanguageSelectorMenu = language;
        logic.OptionsMenu = options;
        logic.CarrerMenu = career;
        logic.QuickRaceMenu = quick;
        logic.GarageMenu = garage;
        logic.CreditsMenu = credits;
        logic.BG_Images = new[] { new Sprite { name = "Menu/bg01" }, new Sprite { name = "Menu/bg02" }, new Sprite { name = "Menu/bg03" } };
        Fill(logic);
    }

    // --- LoadingScene ---

    static void LoadingScene()
    {
        Camera();
        Loading loading = Add<Loading>("Loading", null);
        foreach (string mode in new[] { "Jam", "ABRace", "Collector", "Knockout", "Race", "Freeride", "MenuLoad", "GameLoad" })
        {
            Image image = Add<Image>(mode + "Panel", loading.transform);
            image.gameObject.SetActive(mode == "GameLoad");
            typeof(Loading).GetField(mode).SetValue(loading, image);
        }
        loading.Info = Add<Text>("Info value", loading.transform);
        loading.Info.gameObject.SetActive(false);
        loading.quote = Add<Text>("Quote value", loading.GameLoad.transform);
        LoadingQuotes quotes = Add<LoadingQuotes>("Quotes", loading.transform);
        quotes.jam = new[] { "Keep the gate, keep the lead.", "Hold the gate and the points roll in.", "Bump them off the gate." };
        quotes.collector = new[] { "Every pin counts.", "The next pin is over the hill.", "Grab it before they do." };
        quotes.trackRace = new[] { "Clean lines win races.", "Brake late, turn early.", "The lap is won in the corners." };
        quotes.ABRace = new[] { "From A to B, the short way.", "The straight line is not always the fastest.", "Pick your own road." };
        quotes.KnockOut = new[] { "Last one out each lap.", "Never be last over the line.", "One lap, one less." };
        quotes.Freeride = new[] { "No rules, just the hills.", "Go where the road is not.", "Take your time, take the view." };
        loading.quotes = quotes;
        Fill(loading, 3);
    }

    // --- vehicle prefabs ---

    static GameObject Vehicle(VehicleInfo info)
    {
        GameObject car = Make(info.Id, null);
        car.AddComponent<Rigidbody>().mass = 1200f;
        car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.2f, 4f);
        CarControl control = car.AddComponent<CarControl>();
        GameObject body = Make("Body", car.transform, typeof(MeshRenderer), typeof(TextureChanger));
        body.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Car/Paint"));
        control.centerOfMass = Make("CenterOfMass", car.transform).transform;
        control.centerOfMass.localPosition = new Vector3(0f, -0.3f, 0f);
        control.Wheels = new Transform[4];
        string[] wheelNames = { "WheelFL", "WheelFR", "WheelRL", "WheelRR" };
        for (int i = 0; i < 4; i++)
        {
            Transform wheel = Make(wheelNames[i], car.transform).transform;
            wheel.localPosition = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, -0.2f, i < 2 ? 1.3f : -1.3f);
            WheelPhysics physics = Make("Collider", wheel, typeof(WheelPhysics)).GetComponent<WheelPhysics>();
            physics.SteerWheel = i < 2;
            physics.DriveWheel = true;
            Make("Tire", wheel);
            control.Wheels[i] = wheel;
        }
        Transform[] arms = wheelNames.Select(w => Make("Arm" + w.Substring(5), car.transform, typeof(AnimationControl)).transform).ToArray();
        control.armFLGraphics = arms[0];
        control.armFRGraphics = arms[1];
        control.armRLGraphics = arms[2];
        control.armRRGraphics = arms[3];
        car.AddComponent<CarParticleControl>();
        Make("Dust", car.transform, typeof(ParticleSystem));
        VehicleExtras(car, control);
        return car;
    }
}
