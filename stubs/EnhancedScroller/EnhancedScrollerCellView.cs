// Stand-in for EnhancedScroller's cell view base (EnhancedUI, asset store): the indexes the scroller gives
// a view, the identifier that recycling matches on, and the refresh that the game's cell views override.
using System;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	public class EnhancedScrollerCellView : MonoBehaviour
	{
		/// <summary>Cell views of one prefab share it; a recycled view is reused for the same identifier.</summary>
		public string cellIdentifier;

		[NonSerialized]
		public int cellIndex;

		[NonSerialized]
		public int dataIndex;

		public virtual void RefreshCellView() { }
	}
}
