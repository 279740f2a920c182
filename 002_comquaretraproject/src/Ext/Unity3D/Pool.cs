using UnityEngine;
using Ext.Unity3D.UI.Pool;

namespace Ext.Unity3D
{
	/// <summary>
	/// 원본(prefab)을 capacity 개 복제해 자식으로 두고, 보이기(ShowCache)와 숨기기(HideCache)로 돌려 쓰는 풀.
	/// 숨은 것이 남은 것(RemainCount)이다. 원본은 꺼 두고, 복제는 꺼진 채로 시작한다.
	/// </summary>
	public class Pool : MonoBehaviour
	{
		[SerializeField] ImageCache prefab = null;
		[SerializeField] int capacity = 10;
		ImageCache[] caches;

		void Awake()
		{
			Build();
		}

		ImageCache[] Caches
		{
			get
			{
				Build();
				return caches;
			}
		}

		void Build()
		{
			if (null != caches)
				return;

			prefab.gameObject.SetActive(false);
			caches = new ImageCache[capacity];
			for (int i = 0; i < capacity; ++i)
			{
				var cache = Instantiate(prefab.gameObject).GetComponent<ImageCache>();
				cache.transform.SetParent(transform, false);
				cache.Pool = this;
				cache.Index = i;
				caches[i] = cache;
			}
		}

		public int Count { get { return Caches.Length; } }

		public int RemainCount
		{
			get
			{
				int count = 0;
				foreach (var cache in Caches)
				{
					if (!cache.gameObject.activeSelf)
						++count;
				}
				return count;
			}
		}

		/// <summary>
		/// 숨은 것 가운데 번호가 가장 작은 것. 없으면 -1.
		/// </summary>
		public int NextIndex
		{
			get
			{
				for (int i = 0; i < Caches.Length; ++i)
				{
					if (!caches[i].gameObject.activeSelf)
						return i;
				}
				return -1;
			}
		}

		public ImageCache ShowCache(int index)
		{
			var cache = Caches[index];
			cache.gameObject.SetActive(true);
			return cache;
		}

		public void HideCache(int index)
		{
			Caches[index].gameObject.SetActive(false);
		}

		public void HideAll()
		{
			foreach (var cache in Caches)
				cache.gameObject.SetActive(false);
		}
	}
}
