/*
 * Lets the player choose the UI language. The choice is stored as a Locales enum name in
 * PlayerProfile.Instance.Locale and loaded through Locale.Load. A selector image is moved onto the
 * chosen button, and SwitchLanguage re-runs the scene's Localizer so visible text updates at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LanguageSelector : MonoBehaviour
{
    public Image selector;
    public Button[] languageButtons;
    // Use this for initialization
    void Start()
    {
        Transform backButton = this.transform.Find("BottomLeftButton");
        // While the locale is still "undefined" on first run, the back button is hidden, and
        // OnSelect shows it again after a choice.
        backButton.gameObject.SetActive(!PlayerProfile.Instance.Locale.Equals("undefined"));

        if (PlayerProfile.Instance.Locale.Equals("undefined"))
        {
            PlayerProfile.Instance.Locale = "en";
        }

        Locale.Load(PlayerProfile.Instance.Locale);
        // The stored string must match a Locales name exactly, and the enum value doubles as the
        // index into languageButtons.
        Locales loc = (Locales)Enum.Parse(typeof(Locales), PlayerProfile.Instance.Locale);
        this.RefreshLanguage(loc);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SwitchLanguage(int loc)
    {
        this.RefreshLanguage((Locales)loc);

        PlayerProfile.Instance.Locale = ((Locales)loc).ToString();
        Locale.Load(PlayerProfile.Instance.Locale);

        // FindObjectsOfTypeAll also returns inactive objects, and the first Localizer found is the
        // one refreshed.
        Localizer l = Resources.FindObjectsOfTypeAll<Localizer>()[0];
        l.RunOnScene();
    }

    void RefreshLanguage(Locales loc)
    {
        this.selector.rectTransform.position = this.languageButtons[(int)loc].image.rectTransform.position;
    }

    public void OnSelect()
    {
        Transform backButton = this.transform.Find("BottomLeftButton");
        backButton.gameObject.SetActive(true);
        PlayerProfile.Instance.Save();
    }

    public void OnBack()
    {
        PlayerProfile.Instance.Save();
    }
}
