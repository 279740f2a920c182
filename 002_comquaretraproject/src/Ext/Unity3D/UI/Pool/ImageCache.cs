using UnityEngine;
using UnityEngine.UI;

namespace Ext.Unity3D.UI.Pool
{
	/// <summary>
	/// Ext.Unity3D.Pool 이 만들어 돌려 쓰는 이미지 하나. Index 는 풀 안의 번호다.
	/// </summary>
	public class ImageCache : MonoBehaviour
	{
		[SerializeField] Image image;

		public Image Image
		{
			get { return image ? image : (image = GetComponent<Image>()); }
		}

		public global::Ext.Unity3D.Pool Pool { get; internal set; }
		public int Index { get; internal set; }
	}
}
