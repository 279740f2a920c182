/*
 * Wraps a RankingItem template. The first SetItem clones the template under this object and binds
 * the button; later calls only refresh the clone.
 */
namespace com.quaretra.project.app.view.sub
{
	using UnityEngine;
	public class MusicRankingItem : View
	{
		[SerializeField] private UnityEngine.UI.Button button;
		[SerializeField] private RankingItem item;
		private bool isInstantiate;

		public MusicRankingItem()
		{

		}

		private void Awake()
		{
			this.isInstantiate = false;
		}
		
		public void SetItem(RankingItem.Params p, System.Action<GameObject> callback = null)
		{
			if(null == this.item)
			{
				return;
			}
			if(this.isInstantiate)
			{
				this.item.Refresh(p);
			}
			else
			{
				var go = Instantiate(this.item.gameObject);
				if(null == go)
				{
					return;
				}
				go.name = this.item.name;
				go.transform.SetParent(this.transform);
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				var temp = go.GetComponent<RankingItem>();
				// If the clone has no RankingItem, isInstantiate stays false and the next call
				// clones again.
				if(null == temp)
				{
					return;
				}
				this.item = temp;
				this.item.Refresh(p);
				this.isInstantiate = true;
				this.button.onClick.RemoveAllListeners();
				// The listener is bound only once. Later clicks use the callback from the first
				// successful call, and they pass this object rather than the clone.
				this.button.onClick.AddListener(delegate()
				{
					if(null != callback)
					{
						callback(this.gameObject);
					}
				});
			}
		}
	}
}
