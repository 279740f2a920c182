/*
 * Loading screen for entering play: other code fills the song, record and mission/challenge
 * widgets through the read-only properties, then picks one of three layouts (normal, sync or
 * hidden), each shown by turning on its base object and turning off the other two. The hidden
 * layout loads its image from the CDN into a RawImage. A fill gauge reports progress, is reset by
 * StartProgress and only ever moves forward until HideProgress hides it. IsDone serves the
 * IWaitable contract and reports false only while the album image exists but is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.view.scene
{
    public class IngameLoadingView : SceneView, IWaitable
    {
        [SerializeField]
        private GameObject normalBase;
        [SerializeField]
        private Image topBox;
        [SerializeField]
        private RawImage album;

        [SerializeField]
        private Text musicName;
        [SerializeField]
        private Text groupName;
        [SerializeField]
        private Text difficult;
        [SerializeField]
        private Image middleBox;

        [SerializeField]
        private com.quaretra.project.app.view.sub.IngameLoadingRecordView workdRecord;
        [SerializeField]
        private com.quaretra.project.app.view.sub.IngameLoadingRecordView myRecord;

        

        [SerializeField]
        private Image bottomBox;
        [SerializeField]
        private Text clearHeader;
        [SerializeField]
        private GameObject clearMissionBase;
        [SerializeField]
        private Text clearMission;
        [SerializeField]
        private GameObject clearChallengeBase;
        [SerializeField]
        private Text clearChallenge;
        [SerializeField]
        private Text clearChallengeFooter;
        [SerializeField]
        private GameObject rewardMissionBase;
        [SerializeField]
        private Text rewardMissionHeader;
        [SerializeField]
        private GameObject rewardChallengeBase;
        [SerializeField]
        private Text rewardChallengeHeader;

        [SerializeField]
        private GameObject syncBase;
        [SerializeField]
        private GameObject syncTutorial;
        [SerializeField]
        private GameObject syncCheckYour;

        [SerializeField]
        private GameObject hiddenBase;
        [SerializeField]
        private RawImage hidden;


        [SerializeField]
        private Image loadingGauge;
        /// <summary>
        /// Highest value shown so far, so a smaller later value cannot move the gauge back.
        /// </summary>
        protected float progressPrev;

        #region getter

        public Image TopBox { get { return topBox; } }
        public RawImage Album { get { return album; } }
        public Text MusicName { get { return musicName; } }
        public Text GroupName { get { return groupName; } }
        public Text Difficult { get { return difficult; } }

        /// <summary>
        /// Exposes the workdRecord field.
        /// </summary>
        public com.quaretra.project.app.view.sub.IngameLoadingRecordView WorldRecord { get { return workdRecord; } }
        public com.quaretra.project.app.view.sub.IngameLoadingRecordView MyRecord { get { return myRecord; } }
        public Image BottomBox { get { return bottomBox; } }
        public Text ClearHeader { get { return clearHeader; } }
        public GameObject ClearMissionBase { get { return clearMissionBase; } }
        public Text ClearMission { get { return clearMission; } }
        public GameObject ClearChallengeBase { get { return clearChallengeBase; } }
        public Text ClearChallenge { get { return clearChallenge; } }
        public Text ClearChallengeFooter { get { return clearChallengeFooter; } }
        public GameObject RewardMissionBase { get { return rewardMissionBase; } }
        public Text RewardMissionHeader { get { return rewardMissionHeader; } }
        public GameObject RewardChallengeBase { get { return rewardChallengeBase; } }
        public Text RewardChallengeHeader { get { return rewardChallengeHeader; } }
        #endregion

        void Start()
        {
            // Start runs once before this component's first Update, so the gauge begins empty and
            // hidden.
            loadingGauge.fillAmount = 0;
            loadingGauge.gameObject.SetActive(false);
        }

        public void ShowNormalLayout()
        {
            normalBase.SetActive(true);
            syncBase.SetActive(false);
            hiddenBase.SetActive(false);
        }

        /// <summary>
        /// Exactly one of the two sync children is shown: the tutorial object when isTutorial is
        /// true, otherwise the check-your object.
        /// </summary>
        public void ShowSyncLayout(bool isTutorial)
        {
            normalBase.SetActive(false);
            syncBase.SetActive(true);
            hiddenBase.SetActive(false);
            syncTutorial.SetActive(isTutorial);
            syncCheckYour.SetActive(!isTutorial);
        }

        public void ShowHiddenLayout(WWWFile.DownloadPath imagePath)
        {
            normalBase.SetActive(false);
            syncBase.SetActive(false);
            hiddenBase.SetActive(true);
            // Typed nulls choose the overload; no fallback texture, completion callback or
            // post-process is passed, only the RawImage, the download path and two flags set to
            // true.
            WWWManaged.SetCdnTexture(hidden, imagePath, (Texture2D)null, (Action<bool>)null, true, true, (WWWManaged.OnPostProcess)null);
        }

        public void StartProgress()
        {
            // Both the displayed fill and progressPrev go back to 0, otherwise a value from an
            // earlier load would block lower new values.
            loadingGauge.fillAmount = 0;
            progressPrev = 0;
            loadingGauge.gameObject.SetActive(true);
        }

        public void HideProgress()
        {
            loadingGauge.gameObject.SetActive(false);
        }

        public void UpdateProgress(float progress)
        {
            // Values outside 0 to 1 are cut to that range first, e.g. 1.5 fills the gauge
            // completely.
            progress = Mathf.Clamp01(progress);
            // Example: 0.4 then 0.3 keeps showing 0.4; 0.6 after that moves it to 0.6.
            if (progressPrev < progress)
            {
                progressPrev = progress;
                loadingGauge.fillAmount = progress;
            }

        }

        public bool IsDone
        {
            get
            {
                // The this and gameObject checks use Unity's object truth test, which is false for
                // destroyed objects. A destroyed view, an inactive GameObject or a missing album
                // all give true. Only an existing, active view whose album exists with enabled
                // false makes the caller keep waiting.
                if (this && gameObject && gameObject.activeSelf && album && !album.enabled)
                {
                    return false;
                }
                return true;
            }
        }
    }
}
