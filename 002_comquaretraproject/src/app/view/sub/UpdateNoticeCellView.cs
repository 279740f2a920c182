using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.view.sub
{
	/// <summary>
	/// Scroller cell for one update notice page: its image, header and description.
	/// </summary>
	public class UpdateNoticeCellView : EnhancedScrollerCellView
	{
		public class Params
		{
			public WWWFile.DownloadPath imagePath;
			public string header;
			public string description;
		}

		[SerializeField] private RawImage image;
		[SerializeField] private Text header;
		[SerializeField] private Text description;

		public void SetItem(Params p)
		{
			image.SetCdnTexture(p.imagePath);
			header.text = p.header;
			description.text = p.description;
		}
	}
}
