// Stand-in for the game's advertising plug-in (AdvertManager: interstitials and rewarded videos).
// The real ad networks are not available here: no ad ever loads, no video is ever watched.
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

    public void LoadInterstitial(Action<bool> callback)
    {
        Debug.Log("AdvertManager: load interstitial -> False");
        if (callback != null)
            callback(false);
    }

    public void ShowInterstitial()
    {
        Debug.Log("AdvertManager: show interstitial (nothing shown)");
    }

    public void LoadRewardVideo(Action<bool> callback)
    {
        Debug.Log("AdvertManager: load reward video -> False");
        if (callback != null)
            callback(false);
    }

    // The callback says whether the video was watched to the end: never, here.
    public void ShowRewardVideo(Action<bool> callback)
    {
        Debug.Log("AdvertManager: show reward video (nothing shown)");
        if (callback != null)
            callback(false);
    }
}
