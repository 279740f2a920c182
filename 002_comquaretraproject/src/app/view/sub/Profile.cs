/*
 * Shows a player's face and tier badge, and tells waiters whether the face is still pending.
 */
using UnityEngine;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	using UnityEngine;
	using Ext.Unity3D;
	using Ext.Unity3D.Cdn;
	using Ext.Unity3D.UI;
	public class Profile : View, IWaitable
	{
		[SerializeField] private Texture2D faceTexture;
		[SerializeField] private UnityEngine.UI.RawImage face;
		[SerializeField] private SpritesComponent tierSprites;
		[SerializeField] private UnityEngine.UI.Image tier;

		public Profile()
		{

		}

		 public void UpdateFace(WWWFile.DownloadPath path)
		{
			// A null path shows faceTexture at native size. Otherwise SetCdnTexture gets the path,
			// with faceTexture as its second argument.
			if(null != path)
			{
				this.face.SetCdnTexture(path, this.faceTexture);
			}
			else
			{
				this.face.texture = this.faceTexture;
				this.face.SetNativeSize();
			}
		}

		public void UpdateTier(int index)
		{
			this.tier.sprite = tierSprites.GetSprite(index);
			this.tier.SetNativeSize();
		}

		public void UpdateTierColor(Color32 color)
		{
			this.tier.color = color;
		}

		public bool IsDone
		{
			get
			{
				// Pending only while this object exists, is active and has face disabled. A
				// destroyed or inactive Profile reports done.
				if(this && this.gameObject && this.gameObject.activeSelf && this.face.enabled == false)
				{
					return false;
				}
				return true;
			}
		}
	}
}
