// Stand-in for Invictus' "More Games" panel plug-in (InvictusMoreGames).
// The real plug-in and its web service are not available here: no data ever downloads and nothing is shown.
using UnityEngine;

namespace InvictusMoreGames
{
    public class MoreGamesPanelController
    {
        static MoreGamesPanelController instance;

        public static MoreGamesPanelController Instance
        {
            get
            {
                if (instance == null)
                    instance = new MoreGamesPanelController();
                return instance;
            }
        }

        public bool isSuccessDataDonloaded()
        {
            return false;
        }

        public void StartDataDownload()
        {
            Debug.Log("MoreGames: data download asked for; no service here");
        }

        public void Show()
        {
            Debug.Log("MoreGames: no data, nothing to show");
        }
    }
}
