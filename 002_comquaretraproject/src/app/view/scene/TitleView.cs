/*
 * Runs the title screen through its intro, terms agreement, loading and main sections, and shows
 * an optional version label. Start hides every section, and callers then show them one at a time.
 * The terms section tracks a checked flag that controls which buttons are enabled and which terms
 * sprite is drawn. The loading section shows one of three captions. It fills a gauge that only
 * moves forward, and centres a label and its percentage text as a pair.
 */
using System.Collections.Generic;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;
using UnityEngine;
using UnityEngine.UI;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.scene
{
	public class TitleView : SceneView
	{
		public enum EVENT
		{
			LinkTerms,
			CheckTerms,
			UncheckTerms,
			AgreeTerms,
			NewGame,
			Login,
		}
		
		public enum LOADING_TYPE 
		{
			Download,
			Updating,
			Loading,
		}
		
		[SerializeField]
		private GameObject introBase;
		[SerializeField]
		private Animation introAnim;
		[SerializeField]
		private TitleEmblemView introEmblem;
		[SerializeField]
		private GameObject termsBase;
		[SerializeField]
		private Button btnTerms;
		[SerializeField]
		private Image termsCheck;
		[SerializeField]
		private SpritesComponent termsTextSprites;
		[SerializeField]
		private Image terms;
		[SerializeField]
		private ButtonCache btnAgree;
		[SerializeField]
		private GameObject loadingBase;
		[SerializeField]
		private TipView tip;
		[SerializeField]
		private Image loadingGauge;
		[SerializeField]
		private GameObject downloadTypeBase;
		[SerializeField]
		private Text downloadWaitText;
		[SerializeField]
		private Text downloadText;
		[SerializeField]
		private Text downloadPercent;
		[SerializeField]
		private GameObject updatingTypeBase;
		[SerializeField]
		private Text updatingText;
		[SerializeField]
		private Text updatingPercent;
		[SerializeField]
		private GameObject loadingTypeBase;
		[SerializeField]
		private Text loadingText;
		[SerializeField]
		private GameObject mainBase;
		[SerializeField]
		private Button btnLogin;
		[SerializeField]
		private Text touchToStart;
		[SerializeField]
		private Text version;
		
		private bool isTermCheck = false;
		private string termsCheckedSpriteName;
		private string termsUnchekedSpriteName;
		/// <summary>
		/// Highest progress shown so far. StartLoadingGauge sets it to -1 so the first update, even
		/// at 0, passes the strict greater-than check.
		/// </summary>
		private float curProgress;
		
		public bool IsShowTitleIntro { get { return introBase.gameObject.activeSelf; } }
		public bool IsIntroAnimCompleted { get { return !introAnim.isPlaying; } }
		public TitleEmblemView IntroEmblem { get { return introEmblem; } }
		public TipView Tip { get { return tip; } }
		public Text DownloadWaitText { get { return downloadWaitText; } }
		public Text DownloadText { get { return downloadText; } }
		public Text UpdatingText { get { return updatingText; } }
		public Text LoadingText { get { return loadingText; } }
		public Button BtnLogin { get { return btnLogin; } }
		public bool IsShowVersion { get { return version.gameObject.activeSelf; } }
		
		void Start()
		{
			HideIntro();
			HideTerms();
			HideLoading();
			HideMain();
			HideVersion();
		}
		
		/// <summary>
		/// The emblem is set only when paths are given and it is not set up yet, so repeated calls
		/// keep the first emblem.
		/// </summary>
		public void ShowIntro(List<WWWFile.DownloadPath> pathParams = null)
		{
			introBase.SetActive(true);
			if(!introEmblem.IsSetup && pathParams != null)
				introEmblem.SetEmblem(pathParams);
		}
		
		public void HideIntro()
		{
			introBase.SetActive(false);
		}
		
		/// <summary>
		/// Each call resets the flow to unchecked: the check mark is hidden, the terms button is
		/// enabled, Agree is disabled and the unchecked terms sprite is shown. The sprite names are
		/// kept for OnCheck to swap between.
		/// </summary>
		public void ShowTerms(string btnAgreeText, string termsCheckedSpriteName, string termsUnchekedSpriteName)
		{
			termsBase.SetActive(true);
			this.termsCheckedSpriteName = termsCheckedSpriteName;
			this.termsUnchekedSpriteName = termsUnchekedSpriteName;
			isTermCheck = false;
			termsCheck.gameObject.SetActive(false);
			btnTerms.interactable = true;
			btnAgree.Interactable = false;
			btnAgree.Text = btnAgreeText;
			terms.sprite = termsTextSprites.GetSprite(this.termsUnchekedSpriteName);
			terms.SetNativeSize();
		}
		
		public void HideTerms()
		{
			termsBase.SetActive(false);
		}
		
		/// <summary>
		/// Exactly one of the three caption bases is active afterwards. UpdateLoadingGauge reads
		/// these active flags to choose which texts to update.
		/// </summary>
		public void ShowLoading(LOADING_TYPE loadingType)
		{
			loadingBase.SetActive(true);
			downloadTypeBase.SetActive(LOADING_TYPE.Download == loadingType);
			updatingTypeBase.SetActive(LOADING_TYPE.Updating == loadingType);
			loadingTypeBase.SetActive(LOADING_TYPE.Loading == loadingType);
		}
		
		public void HideLoading()
		{
			loadingBase.SetActive(false);
		}
		
		public void StartLoadingGauge()
		{
			loadingGauge.fillAmount = 0;
			curProgress = -1;
		}
		
		/// <summary>
		/// Progress is clamped to 0..1 and ignored unless it exceeds the last shown value, so the
		/// gauge never moves backward. Percentage text exists only for the download and updating
		/// captions; the plain loading caption only moves the gauge.
		/// </summary>
		public void UpdateLoadingGauge(float progress)
		{
			progress = Mathf.Clamp01(progress);
			if(curProgress < progress)
			{
				loadingGauge.fillAmount = progress;
				curProgress = progress;
				Text t1 = null, t2 = null;
				if(downloadTypeBase.activeSelf)
				{
					t1 = downloadPercent;
					t2 = downloadText;
				} 
				else if(updatingTypeBase.activeSelf)
				{
					t1 = updatingPercent;
					t2 = updatingText;
				}
				if(t1 != null)
				{
					// The "0.#%" format multiplies by 100 and keeps one decimal place, so 0.4567
					// shows as "45.7%" and 1 shows as "100%".
					t1.text = curProgress.ToString("0.#%");
					float t2Width = t2.preferredWidth, t1Width = (t1 ? t1.preferredWidth : 0);
					float totalWidth = t2Width + t1Width;
					Vector3 t2Pos = t2.transform.localPosition;
					// The label and percentage are centred as a pair. With a 200-wide label and
					// 60-wide percent, the total is 260, the label sits at x=-130 and the percent
					// at -130+200=70.
					t2Pos.x = -(totalWidth / 2);
					t2.transform.localPosition = t2Pos;
					Vector3 t1Pos = t1.transform.localPosition;
					t1Pos.x = t2Pos.x + t2Width;
					t1.transform.localPosition = t1Pos;
				}
			}
		}
		
		public void ShowMain()
		{
			mainBase.SetActive(true);
		}
		
		public void HideMain()
		{
			mainBase.SetActive(false);
		}
		
		public void ShowVersion(string text)
		{
			version.text = text;
			version.gameObject.SetActive(true);
		}
		
		public void HideVersion()
		{
			version.gameObject.SetActive(false);
		}
		
		public void OnLink()
		{
			DoEvent<EVENT>(EVENT.LinkTerms, null);
		}
		
		/// <summary>
		/// Flips the checked state. While checked, the terms button is disabled and Agree is
		/// enabled, and the reverse while unchecked. The sprite is then swapped and resized, and
		/// CheckTerms or UncheckTerms is raised to match the new state.
		/// </summary>
		public void OnCheck()
		{
			isTermCheck = !isTermCheck;
			termsCheck.gameObject.SetActive(isTermCheck);
			btnTerms.interactable = !isTermCheck;
			btnAgree.Interactable = isTermCheck;
			terms.sprite = termsTextSprites.GetSprite(isTermCheck ? termsCheckedSpriteName : termsUnchekedSpriteName);
			terms.SetNativeSize();
			DoEvent<EVENT>(isTermCheck ? EVENT.CheckTerms : EVENT.UncheckTerms, null);
		}
		
		public void OnAgree()
		{
			DoEvent<EVENT>(EVENT.AgreeTerms, null);
		}
		
		public void OnNewGame()
		{
			DoEvent<EVENT>(EVENT.NewGame, null);
		}
		
		public void OnLogin()
		{
			DoEvent<EVENT>(EVENT.Login, null);
		}
	}
}
