/*
 * Builds the player or ranking info popup out of seven panel views. OnAwake maps each panel event
 * to its onEvent callback in Params, and each call runs only while the popup is open and the
 * callback is set. OnRefresh asks each Func in Params to fill its panel's buffer and shows the
 * panels that depend on TYPE: card book for rankings, and sync, option and account for the player.
 * Layout then stacks the shown panels and sizes the scroll content. RefreshEdit refreshes only the
 * basic panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// Player or ranking info. The panels are stacked in the scroll area from the top, each filled by
	/// its function from Params; the player gets the settings and account panels, a ranked player
	/// the card book panel. The panels' buttons go to the onEvent handlers.
	/// </summary>
	public class InfoPopup : Popup
	{
		public enum TYPE
		{
			Player,
			LeagueRanking,
			MusicRanking,
		}

		public class Params : Popup.Params
		{
			public TYPE type;

			public Action<InfoPopup> onEventEdit;
			public Action<InfoPopup, TYPE> onEventCardBook;
			public Action<InfoPopup, int> onEventBgmSync;
			public Action<InfoPopup> onEventTouchSync;
			public Action<InfoPopup, int> onEventGraphic;
			public Action<InfoPopup> onEventLanguage;
			public Action<InfoPopup> onEventSupport;
			public Action<InfoPopup> onEventLogin;
			public Action<InfoPopup> onEventSignup;
			public Action<InfoPopup> onEventChangeEmail;
			public Action<InfoPopup> onEventChangePassword;
			public Action<InfoPopup> onEventAnotherLogin;
			public Action<InfoPopup> onEventLeave;

			public Func<InfoBasicView, TYPE, InfoBasicView.Params> infoBasicFunc;
			public Func<InfoOfficialView, TYPE, InfoOfficialView.Params> infoOfficialFunc;
			public Func<InfoCardBookView, InfoCardBookView.Params> infoCardBookFunc;
			public Func<InfoRecordView, InfoRecordView.Params> infoRecordFunc;
			public Func<InfoSyncView, InfoSyncView.Params> infoSyncFunc;
			public Func<InfoOptionView, InfoOptionView.Params> infoOptionFunc;
			public Func<InfoAccountView, InfoAccountView.Params> infoAccountFunc;
		}

		[SerializeField] private InfoBasicView basicView;
		[SerializeField] private InfoOfficialView officialView;
		[SerializeField] private InfoCardBookView cardBookView;
		[SerializeField] private InfoRecordView recordView;
		[SerializeField] private InfoSyncView syncView;
		[SerializeField] private InfoOptionView optionView;
		[SerializeField] private InfoAccountView accountView;

		public TYPE Type
		{
			get { return ((Params)paramBuffer).type; }
		}

		protected override void OnAwake()
		{
			basicView.BindEvent(InfoBasicView.EVENT.Edit, (evt, arg) => Call(P.onEventEdit));
			// Type is passed along so the handler can tell a league ranking from a music ranking.
			cardBookView.BindEvent(InfoCardBookView.EVENT.CardBook, (evt, arg) =>
			{
				if (IsOpened && null != P.onEventCardBook)
				{
					P.onEventCardBook(this, Type);
				}
			});
			syncView.BindEvent(InfoSyncView.EVENT.Select, (evt, arg) =>
			{
				// The sync view hands over the toggle turned on; its place among the view's toggles
				// is the sync index.
				GameObject go = arg as GameObject;
				// GetComponentsInChildren includes inactive toggles, so the index is the toggle's
				// place among all of them. For example, with toggles A, B and C and B turned on,
				// the index is 1. A non-GameObject arg, or a toggle not in the list, gives -1 and
				// no call.
				int index = (go ? Array.IndexOf(syncView.GetComponentsInChildren<Toggle>(true), go.GetComponent<Toggle>()) : -1);
				if (IsOpened && 0 <= index && null != P.onEventBgmSync)
				{
					P.onEventBgmSync(this, index);
				}
			});
			syncView.BindEvent(InfoSyncView.EVENT.TouchSync, (evt, arg) => Call(P.onEventTouchSync));
			optionView.BindEvent(InfoOptionView.EVENT.Graphic, (evt, arg) =>
			{
				if (IsOpened && null != P.onEventGraphic)
				{
					// The arg is unboxed as an int, which InfoOptionView supplies as the toggle
					// index: 0 for high, 1 for low.
					P.onEventGraphic(this, (int)arg);
				}
			});
			optionView.BindEvent(InfoOptionView.EVENT.Language, (evt, arg) => Call(P.onEventLanguage));
			accountView.BindEvent(InfoAccountView.EVENT.Support, (evt, arg) => Call(P.onEventSupport));
			accountView.BindEvent(InfoAccountView.EVENT.Login, (evt, arg) => Call(P.onEventLogin));
			accountView.BindEvent(InfoAccountView.EVENT.Signup, (evt, arg) => Call(P.onEventSignup));
			accountView.BindEvent(InfoAccountView.EVENT.ChangeEmail, (evt, arg) => Call(P.onEventChangeEmail));
			accountView.BindEvent(InfoAccountView.EVENT.ChangePassword, (evt, arg) => Call(P.onEventChangePassword));
			accountView.BindEvent(InfoAccountView.EVENT.AnotherLogin, (evt, arg) => Call(P.onEventAnotherLogin));
			accountView.BindEvent(InfoAccountView.EVENT.Leave, (evt, arg) => Call(P.onEventLeave));
		}

		private Params P
		{
			get { return (Params)paramBuffer; }
		}

		/// <summary>
		/// Shared guard for the callbacks that take only the popup. A click while the popup is not
		/// open, or with no handler set, is dropped.
		/// </summary>
		private void Call(Action<InfoPopup> handler)
		{
			if (IsOpened && null != handler)
			{
				handler(this);
			}
		}

		/// <summary>
		/// Fills every panel again, e.g. after the account changed.
		/// </summary>
		protected override void OnRefresh()
		{
			Params p = P;
			bool isPlayer = (p.type == TYPE.Player);

			RefreshEdit();
			// With no infoOfficialFunc this passes null, which Refresh ignores, so the panel keeps
			// whatever it showed before.
			officialView.Refresh(null != p.infoOfficialFunc ? p.infoOfficialFunc(officialView, p.type) : null);
			// For a ranking with no infoCardBookFunc, the card book panel is shown but not
			// refilled.
			cardBookView.gameObject.SetActive(!isPlayer);
			if (!isPlayer && null != p.infoCardBookFunc)
			{
				cardBookView.Refresh(p.infoCardBookFunc(cardBookView));
			}
			if (null != p.infoRecordFunc)
			{
				recordView.Refresh(p.infoRecordFunc(recordView));
			}
			syncView.gameObject.SetActive(isPlayer);
			optionView.gameObject.SetActive(isPlayer);
			accountView.gameObject.SetActive(isPlayer);
			if (isPlayer)
			{
				if (null != p.infoSyncFunc)
				{
					syncView.Refresh(p.infoSyncFunc(syncView));
				}
				if (null != p.infoOptionFunc)
				{
					optionView.Refresh(p.infoOptionFunc(optionView));
				}
				if (null != p.infoAccountFunc)
				{
					accountView.Refresh(p.infoAccountFunc(accountView));
				}
			}

			// Layout takes the same isPlayer as the visibility switches above, so hidden panels
			// get no position and take no height.
			Layout(isPlayer);
		}

		/// <summary>
		/// Fills the basic panel again, after the nickname or the face was edited.
		/// </summary>
		public void RefreshEdit()
		{
			Params p = P;
			if (null != p.infoBasicFunc)
			{
				basicView.Refresh(p.infoBasicFunc(basicView, p.type));
			}
		}

		/// <summary>
		/// Stacks the shown panels downward from the top of the scroll content and sizes it to them.
		/// </summary>
		private void Layout(bool isPlayer)
		{
			// With the field defaults for a ranking, basic sits at 0, official at -200, card book
			// at -440 and record at -640. The content height is then 640 plus the record panel's
			// height.
			float y = 0;
			basicView.SetPositionY(y);
			y -= basicView.Height;
			officialView.SetPositionY(y);
			y -= officialView.Height;
			if (!isPlayer)
			{
				cardBookView.SetPositionY(y);
				y -= cardBookView.Height;
			}
			recordView.SetPositionY(y);
			y -= recordView.Height;
			if (isPlayer)
			{
				syncView.SetPositionY(y);
				y -= syncView.Height;
				optionView.SetPositionY(y);
				y -= optionView.Height;
				accountView.SetPositionY(y);
				y -= accountView.Height;
			}
			if (scroller && scroller.content)
			{
				// y has only moved down from 0, so -y is the total height of the shown panels.
				// Setting verticalNormalizedPosition to 1 scrolls back to the top.
				scroller.content.sizeDelta = new Vector2(scroller.content.sizeDelta.x, -y);
				scroller.verticalNormalizedPosition = 1;
			}
		}
	}
}
