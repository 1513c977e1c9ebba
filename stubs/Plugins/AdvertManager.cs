// Stand-in for the game's advertising plug-in (AdvertManager: interstitials and rewarded videos).
// The real ad networks are not available here: no ad ever loads unless a test sets AdsAvailable.
using System;
using UnityEngine;

public class AdvertManager
{
    static AdvertManager instance;

    public static AdvertManager Instance
    {
        get
        {
            if (instance == null)
                instance = new AdvertManager();
            return instance;
        }
    }

    // False: there is no ad network. A test may set it to pretend ads load and are watched.
    public bool AdsAvailable { get; set; }

    public void LoadInterstitial(Action<bool> callback)
    {
        Debug.Log("AdvertManager: load interstitial -> " + AdsAvailable);
        if (callback != null)
            callback(AdsAvailable);
    }

    public void ShowInterstitial()
    {
        Debug.Log("AdvertManager: show interstitial (nothing shown)");
    }

    public void LoadRewardVideo(Action<bool> callback)
    {
        Debug.Log("AdvertManager: load reward video -> " + AdsAvailable);
        if (callback != null)
            callback(AdsAvailable);
    }

    // The callback says whether the video was watched to the end.
    public void ShowRewardVideo(Action<bool> callback)
    {
        Debug.Log("AdvertManager: show reward video (nothing shown) -> " + AdsAvailable);
        if (callback != null)
            callback(AdsAvailable);
    }
}
