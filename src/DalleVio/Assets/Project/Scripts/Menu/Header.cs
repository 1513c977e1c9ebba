/*
 * Keeps the top bar's coin counter in step with PlayerProfile.Instance.Coins by checking every
 * frame and playing a "Change" animation on any difference; it also sets which social button shows
 * and opens the shop panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class Header : MonoBehaviour
{
    public Button GCButton;
    public Button GPButton;
    public Text Coins;

    public Image Shop;

    Animator CoinsAnimator;
    int coins = 0;

    void Awake()
    {
        if (GPButton)
            GPButton.gameObject.SetActive(true);
        if (GCButton)
            GCButton.gameObject.SetActive(false);
        if (this.Shop)
            this.Shop.gameObject.SetActive(false);
        
        this.CoinsAnimator = Coins.gameObject.GetComponent<Animator>();
    }

    // Use this for initialization
    void Start () {
        this.coins = PlayerProfile.Instance.Coins;
        // Pads to seven digits, so 1250 is shown as "0001250".
        Coins.text = string.Format("{0:0000000}", this.coins);
    }
	
	// Update is called once per frame
	void Update () {
        if (coins != PlayerProfile.Instance.Coins)
        {
            coins = PlayerProfile.Instance.Coins;
            Coins.text = string.Format("{0:0000000}", this.coins);
            // A normalized time of 0 restarts the animation from the beginning even if it is
            // already playing.
            this.CoinsAnimator.Play("Change", -1, 0.0f);
        }
    }

    public void OnSocialButton()
    {
        SocialHelper.Instance.ShowAchievementsUI();
    }

    public void OnShop()
    {
        if (this.Shop)
            this.Shop.gameObject.SetActive(true);
    }
}
