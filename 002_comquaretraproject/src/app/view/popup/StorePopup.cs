/*
 * Runs the tabbed store popup, where six menus indexed by TYPE each own a panel of reusable item
 * slots. OnBuild titles the tabs, selects the starting tab and starts the shop BGM. SetState
 * highlights one tab, and SetItems fills its slots from the matching Params function, then resizes
 * the scroll contents to fit the last filled slot. Clicks and per-frame updates go back to the
 * caller through Params callbacks. When the popup opens, other BGMs fade out while the shop track
 * fades in, and OnClose reverses this. The fade coroutines share static lists and a Generation
 * counter, so a newer fade stops older ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.Collection.AntiGC;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	public class StorePopup : Popup
	{
		// BGM
		public static string BGM_SHOP;

		/// <summary>
		/// OnBuild caches this value, and SetItems and the click handlers read it, so they depend
		/// on OnBuild having run.
		/// </summary>
		private Params param;

		/// <summary>
		/// Holds the tracks that were playing when the store opened. OnBuild fills it, and OnClose
		/// fades those tracks back in and then empties it.
		/// </summary>
		private FastArray<MiniAudioCS> PrevBgms = new FastArray<MiniAudioCS>(4);

		// serialize
		[SerializeField] private List<Menu> menus;

        /// <summary>
        /// These are the top and bottom margins that ResetScaleBg adds around the item list when it
        /// computes the contents height.
        /// </summary>
        private float bgStartY = 209.0f;
		private float bgEndHeidht = 17.0f;

		/// <summary>
		/// The values double as indices into menus and menuTitleArray, and as the integer names of
		/// the tab objects that OnMenu reads.
		/// </summary>
		public enum TYPE
		{
			Recommend,
			Diamond,
			RhythmPoint,
			Headphone,
			CardPack,
			InvenExpand,
		}

		[Serializable]
		public class Menu
		{
			public Image imageSelect;
			public Image imageIcon;
			public Text textTitle;

			public GameObject ItemBase;

			/// <summary>
			/// The slots are fixed and reused on every refresh. Slots beyond the returned params
			/// are deactivated, never created or destroyed.
			/// </summary>
			public List<StoreItem> Items;
		}

		/// <summary>
		/// Item data comes from functions, so every tab switch asks the caller for current values.
		/// menuTitleArray needs at least six entries, one per TYPE.
		/// </summary>
		public class Params : Popup.Params
		{
			public TYPE type;
			public string[] menuTitleArray;

			public Func<RecommendStoreItem.Param[]> recommendParamsFunc;
			public Func<DiamondStoreItem.Param[]> diamondParamsFunc;
			public Func<StoreItem.Param[]> rhythmPointParamsFunc;
			public Func<StoreItem.Param[]> headphoneParamsFunc;
			public Func<CardPackStoreItem.Param[]> cardPackParamsFunc;
			public Func<InvenExpandStoreItem.Param> invenExpandParamsFunc;

			public Action<StorePopup, int, TYPE> itemClickedCallback;
			public Action<StorePopup, int> recommendDetailClickedCallback;
			public Action<StorePopup, List<StoreItem>> updateCallback;
			public Action<StorePopup> diamondUpdateCallback;
		}

		private TYPE Type;

		private Menu SelectedMenu { get { return menus[(int)Type]; } }

		protected override void OnBuild()
        {
            base.OnBuild();

            param = (Params)paramBuffer;

			menus[(int)TYPE.Recommend].textTitle.text = param.menuTitleArray[(int)TYPE.Recommend];
            menus[(int)TYPE.Diamond].textTitle.text = param.menuTitleArray[(int)TYPE.Diamond];
            menus[(int)TYPE.RhythmPoint].textTitle.text = param.menuTitleArray[(int)TYPE.RhythmPoint];
            menus[(int)TYPE.Headphone].textTitle.text = param.menuTitleArray[(int)TYPE.Headphone];
            menus[(int)TYPE.CardPack].textTitle.text = param.menuTitleArray[(int)TYPE.CardPack];
            menus[(int)TYPE.InvenExpand].textTitle.text = param.menuTitleArray[(int)TYPE.InvenExpand];

            // SetState fills the starting tab and reads param, so param must be stored before this
            // call.
            SetState(param.type);

			var items = menus[(int)TYPE.Recommend].Items;
			for (int i = 0; i < items.Count; ++i)
			{
				// Each Recommend detail button reports its slot through the name of the
				// great-grandparent of the clicked object, parsed as an integer. A non-numeric
				// name makes int.Parse throw.
				items[i].BindEvent(RecommendStoreItem.EVENT.Detail, (evt, arg) =>
				{
					var go = (GameObject)arg;
					int index = int.Parse(go.transform.parent.parent.parent.name);

					if (null != param.recommendDetailClickedCallback)
					{
						param.recommendDetailClickedCallback.Invoke(this, index);
					}
				});
			}

            // Store Bgm 관련
            Generation += 1;

            // The shop track starts at volume 0 and reaches full volume through FadeInAudio.
            var bgm = BgmPlayer.Play(BGM_SHOP, loop: true, volume: 0.0f, isAutoClose: true, isForceAndStore: true);

            PrevBgmsFO.Clear();
            PrevBgmsFI.Clear();
            // Every other track is both remembered in PrevBgms and faded out. Those tracks fade
            // without closing, so OnClose can bring them back.
            for (int i = 0, max = BgmPlayer.Count; i < max; ++i)
            {
                var audio = BgmPlayer.GetAt(i);
                if (audio == bgm)
                {
                    // 현재 오픈한 BGM은 비어둔다
                    continue;
                }
                
                PrevBgms.Add(audio);
                PrevBgmsFO.AddLast(audio);
            }

            if (PrevBgmsFO.Count > 0)
            {
                // At 0.0334 per frame, a track at volume 1 reaches 0 on the 30th step, about half
                // a second at 60 frames per second.
                CoroutineTaskManager.AddTask(FadeOutAudio(PrevBgmsFO, 0.0334f, isAutoClose: false, gen: Generation));
            }

            PrevBgmsFI.AddLast(bgm);
            CoroutineTaskManager.AddTask(FadeInAudio(PrevBgmsFI, 0.0334f, Generation));
		}

		protected override void OnClose()
        {
			if( TapjoyControl.IsBgmStop() ) BgmPlayer.ResumeAll();

            // A new generation stops the fades started by OnBuild before the shared lists are
            // cleared and refilled.
            Generation += 1;

            // 상점 BGM은 서서히 꺼짐
            PrevBgmsFO.Clear();
            int shopBgmIndex;
            // Only the entry FindIndex returns is faded, and it is closed once its volume reaches
            // 0.
            if ((shopBgmIndex = BgmPlayer.FindIndex(BGM_SHOP)) != -1)
            {
                PrevBgmsFO.AddLast(BgmPlayer.GetAt(shopBgmIndex));
                CoroutineTaskManager.AddTask(FadeOutAudio(PrevBgmsFO, 0.0334f, isAutoClose: true, gen: Generation));
            }

            // 원래 BGM은 서서히 켜짐
            PrevBgmsFI.Clear();
            for (int i = 0, max = PrevBgms.Count; i < max; ++i)
            {
                PrevBgmsFI.AddLast(PrevBgms[i]);
            }

            if (PrevBgmsFI.Count > 0)
            {
                CoroutineTaskManager.AddTask(FadeInAudio(PrevBgmsFI, 0.0334f, Generation));
            }

            // This is cleared only after its tracks were copied into PrevBgmsFI, which the fade-in
            // coroutine keeps using.
            PrevBgms.Clear();
		}

		/// <summary>
		/// Show and Hide toggle only the scroller and the scroll area transform.
		/// </summary>
		public override void Show()
		{
			scroller.enabled = true;
			scrollArea.transform.ShowTransform();
		}

		public override void Hide()
		{
			scroller.enabled = false;
			scrollArea.transform.HideTransform();
		}

		/// <summary>
		/// Every frame while the Recommend or Diamond tab is selected, the matching callback runs.
		/// The Recommend callback also receives that tab's slots.
		/// </summary>
		void Update()
		{
			if (Type == TYPE.Recommend)
			{
				var p = (Params)paramBuffer;

				if (null != p.updateCallback)
				{
					p.updateCallback.Invoke(this, menus[(int)TYPE.Recommend].Items);
				}
			}
			else if (Type == TYPE.Diamond)
			{
				var p = (Params)paramBuffer;

				if (null != p.diamondUpdateCallback)
				{
					p.diamondUpdateCallback.Invoke(this);
				}
			}
		}

		/// <summary>
		/// Refills the selected tab with fresh data from Params without changing the tab colors.
		/// </summary>
		public void SetCurrentItems()
		{
			SetItems(Type, SelectedMenu.Items);
		}

		/// <summary>
		/// Type is set first, so SelectedMenu resolves to the menu at index type, and each menu is
		/// compared with it by reference. That menu is shown with an opaque highlight, black icon
		/// and text, and refilled. The others are hidden, with a transparent highlight and white
		/// icon and text.
		/// </summary>
		public void SetState(TYPE type)
		{
			Type = type;

			foreach (var menu in menus)
			{
                if (SelectedMenu == menu)
				{
					menu.ItemBase.SetActive(true);
					menu.imageSelect.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
					menu.imageIcon.color = Color.black;
					menu.textTitle.color = Color.black;

					SetItems(type, menu.Items);
				}
				else
				{
					menu.ItemBase.SetActive(false);
					menu.imageSelect.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
					menu.imageIcon.color = Color.white;
					menu.textTitle.color = Color.white;
				}
			}
		}

		private void SetItems(TYPE type, List<StoreItem> shopItems)
		{
			messageBase.gameObject.SetActive(true);
			messageBase.gameObject.SetActive(false);

			float posY = 0.0f;
			float itemHeight = 0.0f;

			switch (type)
			{
				case TYPE.Recommend:
                    // Each case invokes its Params function again for a new array, and a null
                    // function here throws.
                    RefreshRecommend(shopItems, param.recommendParamsFunc(), out posY, out itemHeight);
					break;

				case TYPE.Diamond:
                    RefreshDiamondItem(shopItems, param.diamondParamsFunc(), out posY, out itemHeight);
					break;

				case TYPE.RhythmPoint:
                    RefreshItem(shopItems, param.rhythmPointParamsFunc(), out posY, out itemHeight);
					break;

				case TYPE.Headphone:
                    RefreshItem(shopItems, param.headphoneParamsFunc(), out posY, out itemHeight);
					break;

				case TYPE.CardPack:
                    RefreshCardPack(shopItems, param.cardPackParamsFunc(), out posY, out itemHeight);
					break;

				case TYPE.InvenExpand:
                    RefreshInvenExpand(shopItems, param.invenExpandParamsFunc(), out posY, out itemHeight);
					break;
			}

			ResetScaleBg(posY, itemHeight);
		}

		/// <summary>
		/// Deactivates every slot, then activates and refreshes slot i only when params has an
		/// entry i. posY and itemHeight are overwritten by each active slot, so they end up
		/// describing the last one, or stay 0 when none is active. A null or empty array also shows
		/// messageBase.
		/// </summary>
		void RefreshRecommend(List<StoreItem> shopItems, RecommendStoreItem.Param[] itemParams, out float posY, out float itemHeight)
		{
            posY = 0;
			itemHeight = 0;

			if (itemParams == null || itemParams.Length <= 0)
			{
				messageBase.gameObject.SetActive(true);
			}

			for (int i = 0; i < shopItems.Count; ++i)
			{
                var item = shopItems[i];
				item.Inactive();

				if (itemParams != null && i < itemParams.Length)
				{
					item.Active();
					item.Refresh(itemParams[i]);

					posY = item.transform.parent.parent.localPosition.y;
					itemHeight = item.RectTransBox.GetHeight();
				}
			}
		}

		/// <summary>
		/// Follows the same slot pattern as RefreshRecommend, without the empty message. For
		/// example, with 3 params and 5 slots, slots 0 to 2 show and posY comes from the
		/// grandparent of slot 2.
		/// </summary>
		void RefreshDiamondItem(List<StoreItem> shopItems, DiamondStoreItem.Param[] itemParams, out float posY, out float itemHeight)
		{
			posY = 0;
			itemHeight = 0;

			for (int i = 0; i < shopItems.Count; ++i)
			{
				var item = shopItems[i];
				item.Inactive();

				if (itemParams != null && i < itemParams.Length)
				{
					item.Active();
					item.Refresh(itemParams[i]);

					posY = item.transform.parent.parent.localPosition.y;
					itemHeight = item.RectTransBox.GetHeight();
				}
			}
		}

		/// <summary>
		/// The rhythm point and headphone tabs share this method and differ only in the params
		/// function they pass.
		/// </summary>
		void RefreshItem(List<StoreItem> shopItems, StoreItem.Param[] itemParams, out float posY, out float itemHeight)
		{
			posY = 0;
			itemHeight = 0;

            for (int i = 0; i < shopItems.Count; ++i)
            {
                var item = shopItems[i];
                item.Inactive();

                if (itemParams != null && i < itemParams.Length)
                {
                    item.Active();
                    item.Refresh(itemParams[i]);

                    posY = item.transform.parent.parent.localPosition.y;
                    itemHeight = item.RectTransBox.GetHeight();
                }
            }
		}

		void RefreshCardPack(List<StoreItem> shopItems, CardPackStoreItem.Param[] itemParams, out float posY, out float itemHeight)
		{
			posY = 0;
			itemHeight = 0;

			for (int i = 0; i < shopItems.Count; ++i)
			{
				var item = shopItems[i];
				item.Inactive();

				if (itemParams != null && i < itemParams.Length)
				{
					item.Active();
					item.Refresh(itemParams[i]);

					posY = item.transform.parent.parent.localPosition.y;
					itemHeight = item.RectTransBox.GetHeight();
				}
			}
		}

		/// <summary>
		/// Refreshes only slot 0 and does not toggle its active state. The list therefore needs at
		/// least one slot, and the other slots keep their current state.
		/// </summary>
		void RefreshInvenExpand(List<StoreItem> shopItems, InvenExpandStoreItem.Param itemParam, out float posY, out float itemHeight)
		{
			var item = shopItems[0];
			item.Refresh(itemParam);

			posY = item.transform.parent.parent.localPosition.y;
			itemHeight = item.RectTransBox.GetHeight();
		}

		/// <summary>
		/// Example: posY -600 and itemHeight 150 give 209 + 600 + 150 + 17 + 50 = 1026. If
		/// ContentsDefaultHeight is 900, the contents grow to 1026 and vertical scrolling turns on.
		/// Otherwise the default height stays and scrolling is off. The content is then moved back
		/// to Y 0.
		/// </summary>
		void ResetScaleBg(float posY, float itemHeight)
		{
			if (posY < 0) posY *= -1.0f;

			float toEndHeight = bgStartY + posY + itemHeight + bgEndHeidht;

			toEndHeight += 50.0f;

			ContentsHeight = toEndHeight < ContentsDefaultHeight ? ContentsDefaultHeight : toEndHeight;

            scroller.vertical = toEndHeight > ContentsDefaultHeight;

            scroller.content.SetAnchoredPositionY(0.0f);
		}

        /// <summary>
        /// Tab objects must be named by their TYPE integer, so a tab named "2" selects RhythmPoint.
        /// </summary>
        public void OnMenu(GameObject go)
        {
            SoundFx.Play(SelectSound);

            int menu = int.Parse(go.name);
            SetState((TYPE)menu);
        }

        /// <summary>
        /// Each item handler parses the clicked object's name as the slot index and passes it on
        /// with its tab's TYPE.
        /// </summary>
        public void OnClickRecommend(GameObject go)
		{
			int index = Int32.Parse(go.name);
			if (null != param.itemClickedCallback)
			{
				param.itemClickedCallback(this, index, TYPE.Recommend);
			}
		}

		public void OnClickDiamond(GameObject go)
		{
			int index = Int32.Parse(go.name);
			if (null != param.itemClickedCallback)
			{
				param.itemClickedCallback(this, index, TYPE.Diamond);
			}
		}

		public void OnClickRhythmPoint(GameObject go)
		{
			int index = Int32.Parse(go.name);
			if (null != param.itemClickedCallback)
			{
				param.itemClickedCallback(this, index, TYPE.RhythmPoint);
			}
		}

		public void OnClickHeadphone(GameObject go)
		{
			int index = Int32.Parse(go.name);
			if (null != param.itemClickedCallback)
			{
				param.itemClickedCallback(this, index, TYPE.Headphone);
			}
		}

		public void OnClickCardPack(GameObject go)
		{
			int index = Int32.Parse(go.name);
			if (null != param.itemClickedCallback)
			{
				param.itemClickedCallback(this, index, TYPE.CardPack);
			}
		}

		public void OnClickInvenExpand(GameObject go)
		{
			int index = Int32.Parse(go.name);
			if (null != param.itemClickedCallback)
			{
				param.itemClickedCallback(this, index, TYPE.InvenExpand);
			}
		}
		#region = BGM관련 코드 =
        /// <summary>
        /// These are static so fades outlive a single popup instance. Each list is passed by
        /// reference to a coroutine that removes entries as they finish.
        /// </summary>
        private static LinkedList<MiniAudioCS> PrevBgmsFO = new LinkedList<MiniAudioCS>();
        private static LinkedList<MiniAudioCS> PrevBgmsFI = new LinkedList<MiniAudioCS>();
        private static int Generation = 0;

        /// <summary>
        /// Each frame lowers every live track by speed. A track leaves the list when its volume
        /// hits 0, after being closed if isAutoClose is set. It also leaves at once when it is null
        /// or when mina_is_valid does not return 0. The loop ends when the list is empty, or when
        /// Generation no longer equals gen after a frame.
        /// </summary>
        private static IEnumerator FadeOutAudio(LinkedList<MiniAudioCS> audioList, float speed, bool isAutoClose, int gen)
        {
            if (gen != Generation)
            {
                yield break;
            }

            var wfef = new WaitForEndOfFrame();

            while (audioList.Count > 0)
            {
                var node = audioList.First;

                while (node != null)
                {
                    var audio = node.Value;

                    if (audio != null && MiniAudioCS.mina_is_valid(audio.Handle, audio.UniqueKey) == 0)
                    {
                        float vol = MiniAudioCS.GetVolume(audio.Handle);

                        vol = Mathf.Clamp01(vol - speed);
                        MiniAudioCS.SetVolume(audio.Handle, vol);

                        if (vol > 0.0f)
                        {
                            node = node.Next;
                            continue;
                        }

                        if (isAutoClose)
                        {
                            audio.Close();
                        }
                    }

                    // The next node is taken before removal, because LinkedList.Remove detaches
                    // the node and its Next then becomes null.
                    var nodeTemp = node;
                    node = node.Next;

                    audioList.Remove(nodeTemp);
                }

                yield return wfef;

                if (gen != Generation)
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Mirrors FadeOutAudio but raises volume up to 1 and never closes a track. For example,
        /// starting from 0 at 0.0334, the 30th step clamps to 1 and the track is removed from the
        /// list.
        /// </summary>
        private static IEnumerator FadeInAudio(LinkedList<MiniAudioCS> audioList, float speed, int gen)
        {
            if (gen != Generation)
            {
                yield break;
            }

            var wfef = new WaitForEndOfFrame();

            while (audioList.Count > 0)
            {
                var node = audioList.First;

                while (node != null)
                {
                    var audio = node.Value;

                    if (audio != null && MiniAudioCS.mina_is_valid(audio.Handle, audio.UniqueKey) == 0)
                    {
                        float vol = MiniAudioCS.GetVolume(audio.Handle);

                        vol = Mathf.Clamp01(vol + speed);
                        MiniAudioCS.SetVolume(audio.Handle, vol);

                        if (vol < 1.0f)
                        {
                            node = node.Next;
                            continue;
                        }
                    }

                    var nodeTemp = node;
                    node = node.Next;

                    audioList.Remove(nodeTemp);
                }

                yield return wfef;

                if (gen != Generation)
                {
                    yield break;
                }
            }
        }
		#endregion
    }
}
