/*
 * Scroller cell showing one news image loaded from a CDN path. The click callback is attached only
 * on the first SetItem.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using EnhancedUI.EnhancedScroller;
using System;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.view.sub
{
	public class LobbyNewsCellView : EnhancedScrollerCellView
	{
		[SerializeField]
		private ButtonCache button;
		public ButtonCache Button{ get { return button; } }

		[SerializeField]
		private RawImage image;

		[SerializeField]
		private bool isInstantiate;

		void Awake ()
		{
			// Resets the serialized flag, so the first SetItem wires the button.
			isInstantiate = false;
		}

		public void SetItem(WWWFile.DownloadPath path, Action<GameObject> callback)
		{
			// The texture is replaced on every call, but the listener is set only once, so later
			// callbacks are ignored.
			image.SetCdnTexture(path);

			if (isInstantiate)
			{
				return;
			}
			isInstantiate = true;

			button.Button.onClick.RemoveAllListeners();
			button.Button.onClick.AddListener(delegate(){
				if (callback != null)
				{
					callback(gameObject);
				}
			});
		}
	}
}
