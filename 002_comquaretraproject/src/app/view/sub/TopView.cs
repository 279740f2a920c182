using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	/// <summary>
	/// The bar along the top of the lobby screens: profile, nickname, league, emblem and the
	/// player's diamonds, rhythm points and headphones. There is one, kept across scenes; the
	/// static Refresh methods update it when it exists. Its buttons raise the EVENT values.
	/// </summary>
	public class TopView : View
	{
		public enum EVENT
		{
			Info,
			Headphone,
			RhythmPoint,
			Diamond,
		}

		public static TopView Instance { get; private set; }

		[SerializeField] private Profile profile;
		[SerializeField] private Text nickname;
		[SerializeField] private Text leagueName;
		[SerializeField] private Image leagueIcon;
		[SerializeField] private SpritesComponent leagueSprites;
		[SerializeField] private RawImage emblem;

		[SerializeField] private Text diamond;
		[SerializeField] private Text rhythmPoint;
		[SerializeField] private Text headphone;
		[SerializeField] private UICache remainingTimeBase;
		[SerializeField] private Text remainingTime;
		[SerializeField] private Animation consumeTicket;

		[SerializeField] private UICache touchLock;

		[SerializeField] private ButtonCache btnInfo;
		[SerializeField] private ButtonCache btnHeadphone;
		[SerializeField] private ButtonCache btnRhythmPoint;
		[SerializeField] private ButtonCache btnDiamond;

		private void Awake()
		{
			// 再起動で最初のシーンが読み直されたときは、前のもの(アカウントの表示を持つ)を残して新しい方を捨てる.
			if (Instance && Instance != this)
			{
				Destroy(gameObject);
				return;
			}
			Instance = this;
			DontDestroyOnLoad(gameObject);
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		/// <summary>
		/// Each handler (wired to its button by the prefab) forwards the press as one EVENT value
		/// along with the button.
		/// </summary>
		public void OnInfo(GameObject go)
		{
			DoEvent<EVENT>(EVENT.Info, go);
		}

		public void OnHeadphone(GameObject go)
		{
			DoEvent<EVENT>(EVENT.Headphone, go);
		}

		public void OnRhythmPoint(GameObject go)
		{
			DoEvent<EVENT>(EVENT.RhythmPoint, go);
		}

		public void OnDiamond(GameObject go)
		{
			DoEvent<EVENT>(EVENT.Diamond, go);
		}

		public static new void Show()
		{
			if (Instance)
			{
				Instance.transform.ShowTransform();
			}
		}

		public static new void Hide()
		{
			if (Instance)
			{
				Instance.transform.HideTransform();
			}
		}

		/// <summary>
		/// While set, taps on the bar are blocked.
		/// </summary>
		public static bool TouchLockEnable
		{
			set
			{
				if (Instance && Instance.touchLock)
				{
					Instance.touchLock.gameObject.SetActive(value);
				}
			}
		}

		public static void RefreshProfile(WWWFile.DownloadPath path)
		{
			if (Instance && Instance.profile)
			{
				Instance.profile.UpdateFace(path);
			}
		}

		public static void RefreshNickname(string name)
		{
			if (Instance)
			{
				SetText(Instance.nickname, name);
			}
		}

		public static void RefreshLeague(int leagueClass, string className)
		{
			if (Instance)
			{
				SetText(Instance.leagueName, className);
				if (Instance.leagueIcon && Instance.leagueSprites)
				{
					Instance.leagueIcon.sprite = Instance.leagueSprites.GetSprite(leagueClass);
				}
			}
		}

		public static void RefreshEmblem(WWWFile.DownloadPath path)
		{
			if (Instance && Instance.emblem)
			{
				Instance.emblem.SetCdnTexture(path);
			}
		}

		/// <summary>
		/// Counts over max show as max.
		/// </summary>
		public static void RefreshDiamond(int value, int max)
		{
			if (Instance)
			{
				SetText(Instance.diamond, Mathf.Min(value, max).ToCommaSeparatedStringI());
			}
		}

		public static void RefreshRhythmPoint(int value, int max)
		{
			if (Instance)
			{
				SetText(Instance.rhythmPoint, Mathf.Min(value, max).ToCommaSeparatedStringI());
			}
		}

		/// <summary>
		/// The time to the next headphone shows only while headphones are recharging.
		/// </summary>
		public static void RefreshHeadphone(int value, int max, bool isRecharging)
		{
			if (Instance)
			{
				SetText(Instance.headphone, Mathf.Min(value, max).ToCommaSeparatedStringI());
				if (Instance.remainingTimeBase)
				{
					Instance.remainingTimeBase.gameObject.SetActive(isRecharging);
				}
			}
		}

		/// <summary>
		/// The remaining time comes as a time of day counted from midnight (epoch + remaining),
		/// shown as minutes and seconds.
		/// </summary>
		public static void RefreshRemainingTime(DateTime remaining)
		{
			if (Instance)
			{
				SetText(Instance.remainingTime, remaining.ToString("mm:ss"));
			}
		}

		/// <summary>
		/// Plays the ticket being used up, showing the headphones left, and calls done when the
		/// animation ends (at once without the bar).
		/// </summary>
		public static void PlayConsumeTicket(int left, Action done)
		{
			if (!Instance)
			{
				if (null != done)
				{
					done();
				}
				return;
			}
			SetText(Instance.headphone, left.ToCommaSeparatedStringI());
			Instance.StartCoroutine(Instance.OnConsumeTicket(done));
		}

		private IEnumerator OnConsumeTicket(Action done)
		{
			if (consumeTicket)
			{
				consumeTicket.ForcePlay();
				while (consumeTicket.isPlaying)
				{
					yield return null;
				}
			}
			if (null != done)
			{
				done();
			}
		}

		private static void SetText(Text text, string value)
		{
			if (text)
			{
				text.text = (null != value ? value : string.Empty);
			}
		}
	}
}
