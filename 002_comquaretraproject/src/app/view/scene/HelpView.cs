/*
 * Help screen with a paged scroller of pictures. SetData copies the textures into pages and
 * reloads the scroller at position 0. The scroller then asks this delegate for the cell count, a
 * fixed size for each cell, and a HelpPageCellView showing pages[dataIndex]. Finishing a page jump
 * reports the data index through PageJumpComplete, and a tab press raises EVENT.Select.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

namespace com.quaretra.project.app.view.scene
{
	/// <summary>
	/// Scroller cell for one help page picture.
	/// </summary>
	public class HelpPageCellView : EnhancedScrollerCellView
	{
		[SerializeField]
		private RawImage image = default;

		public RawImage Image => this.image;
	}

	/// <summary>
	/// ヘルプのシーン
	/// ・タブ (オブジェクト名がタブの番号) を押すと Select が、ページをめくり終えると PageJumpComplete が呼ばれる
	/// ・SetData で選んだタブのページ (画像) を並べ直し、最初のページから見せる
	/// </summary>
	public class HelpView : SceneView, IEnhancedScrollerDelegate
	{
		public enum EVENT
		{
			Select,
		}

		[SerializeField] private Text[] tabMenuStateTexts = new Text[0];
		[SerializeField] private EnhancedScroller scroller;
		[SerializeField] private EnhancedScrollerCellView cellViewPrefab;
		/// <summary>
		/// Size of every cell along the scroll axis.
		/// </summary>
		[SerializeField] private float space;

		private readonly List<Texture2D> pages = new List<Texture2D>();

		public Text[] TabMenuStateTexts { get { return tabMenuStateTexts; } }

		public Action<int> PageJumpComplete { get; set; }

		private void Awake()
		{
			scroller.Delegate = this;
			// Forwards only the data index; with no subscriber, nothing happens.
			scroller.pageJumpComplete = (_scroller, cellIndex, dataIndex) => {
				PageJumpComplete?.Invoke(dataIndex);
			};
		}

		public void SetData(List<Texture2D> textures)
		{
			pages.Clear();
			// The textures are copied, so later changes to the caller's list do not reach the
			// cells before the next SetData; a null list throws.
			pages.AddRange(textures);
			scroller.ReloadData(0f);
		}

		public void OnSelect(GameObject go)
		{
			DoEvent(EVENT.Select, go);
		}

		#region EnhancedScroller

		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			return pages.Count;
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			return space;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			// A prefab whose view is not a HelpPageCellView gives null here, and that null is
			// returned as it is.
			var view = scroller.GetCellView(cellViewPrefab) as HelpPageCellView;
			if (view != null)
			{
				view.name = dataIndex.ToString();
				view.Image.texture = pages[dataIndex];
			}
			return view;
		}

		#endregion
	}
}
