// Stand-in for the social / achievements plug-in (SocialHelper: Game Center / Google Play Games).
// The real services are not available here: progress is kept in memory and no UI is shown.
using System.Collections.Generic;
using UnityEngine;

public class SocialHelper
{
    public enum AchievementID
    {
        none,
        gates10,
        gates100,
        gates300,
        pins10,
        pins100,
        pins500,
        rookie,
        amateur,
        pro
    }

    static SocialHelper instance;

    readonly Dictionary<AchievementID, double> progress = new Dictionary<AchievementID, double>();

    public static SocialHelper Instance
    {
        get
        {
            if (instance == null)
                instance = new SocialHelper();
            return instance;
        }
    }

    // Progress only grows, up to 100 (unlocked).
    public void ReportAchievementProgress(AchievementID id, double percent)
    {
        if (id == AchievementID.none)
            return;
        double old;
        progress.TryGetValue(id, out old);
        double now = System.Math.Min(100.0, System.Math.Max(old, percent));
        progress[id] = now;
        if (now >= 100.0 && old < 100.0)
            Debug.Log("SocialHelper: achievement unlocked " + id);
    }

    public void ShowAchievementsUI()
    {
        Debug.Log("SocialHelper: achievements UI asked for; nothing shown here");
    }
}
