/*
 * Fills in the coin-pack shop's labels and runs in-app purchases for each pack. Start writes each
 * item's coin amount into its label. If the store has returned product data, Start copies each
 * matching store price into the item's currency label; if not, it hides the currency panel.
 * OnBuyPack buys the product ID at the same index as the item. On success it consumes the product,
 * credits the pack's coins, sets ShowAds to 0, saves the profile and logs an analytics event.
 */
using UnityEngine;

public class Shop : MonoBehaviour {

   public ShopItem[] Items;
   public UnityEngine.UI.Image CurrencyPanel;
   /// <summary>
   /// Product IDs are paired with Items by position, so Items[i] is sold as SkusAndroid[i] in both
   /// Start and OnBuyPack.
   /// </summary>
   public static string[] SkusAndroid = new string[]{"4x4jam.coinpack1", "4x4jam.coinpack2", "4x4jam.coinpack3", "4x4jam.coinpack4"};

    private void Start()
    {
        for (int i = 0; i < Items.Length; i++)
        {
            Items[i].PrizeLabel.text = Items[i].Prize.ToString();
        }

        // A null list means there is no store product data, and the else branch hides the price
        // panel instead of filling labels.
        var skuInfo = InAppManager.Instance.Skus;
        if (skuInfo != null){
            for(int i = 0; i < Items.Length; i++){
                for (int l = 0; l < skuInfo.Count; l++)
                {
                    // Each item scans the whole product list, so if an ID appears twice, the last
                    // matching entry's price is the one shown.
                    if(skuInfo[l].productId ==     SkusAndroid[i])
                    {
                        Items[i].CurrencyLabel.text = skuInfo[l].price;
                    }
                }
            }
        } else {
            CurrencyPanel.gameObject.SetActive(false);
        }
    }

   public void OnBuyPack(int index)
   {
        InAppManager.Instance.PurchaseProduct(SkusAndroid[index], (result) =>
        {
            switch (result)
            {
                case PurchaseResponse.RESULT_OK:
                    //if the product was successfully purchased, 
                    //you should consume it so you can purchase it again
                    InAppManager.Instance.ConsumeProduct(SkusAndroid[index], null);
                    // Every successful purchase sets ShowAds to 0 before the profile is saved
                    // together with the new coin total.
                    PlayerProfile.Instance.ShowAds = 0;
                    PlayerProfile.Instance.Coins += Items[index].Prize;
                    PlayerProfile.Instance.Save();

                    var parameters = new System.Collections.Generic.Dictionary<string, string>();
                    parameters.Add("Purchased Products", Items[index].Prize.ToString());
                    parameters.Add("Career Event", PlayerProfile.Instance.CareerStageUnlocked.ToString());
                    Analytics.Flurry.Instance.LogEvent("Buy Coin Pack", parameters);

                    break;
                case PurchaseResponse.RESULT_ITEM_ALREADY_OWNED:
                    //the product was bought on consumed so try consuming it again,
                    //but look out for recursion that might well occur!
                    InAppManager.Instance.ConsumeProduct(SkusAndroid[index], (success) =>
                    {
                        // A failed consume shows the same purchase error dialog as the default
                        // case; a successful one restarts the whole buy flow for the same index.
                        if (success)
                        {
                            OnBuyPack(index);
                        }
                        else {
                            Dialog.Instance.ShowDialog(Locale.Get("dialog.title.Purchaseerror"), Locale.Get("dialog.message.Purchaseerror"), eDialogButton.Ok);
                        }
                    });

                    break;
                // A cancellation is only logged, and no dialog is shown to the player.
                case PurchaseResponse.RESULT_USER_CANCEL:
                    Debug.Log("User Cancel");
                    break;
                default:
                    Dialog.Instance.ShowDialog(Locale.Get("dialog.title.Purchaseerror"), Locale.Get("dialog.message.Purchaseerror"), eDialogButton.Ok);
                    break;
            }
        });
   }

   public void OnBack()
   {
       this.gameObject.SetActive(false);
   }


}
