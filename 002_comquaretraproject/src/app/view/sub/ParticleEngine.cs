/*
 * Emits ParticleCache particles from this pool on a timer. Play hides every cache, starts the
 * duration clock and schedules OnPlayTask through CoroutineTaskManager. The task shows one
 * particle every 1/emissionRate seconds while RemainCount is above zero, using a weighted Info for
 * each. Update restarts the clock or calls Stop when the duration runs out. Once stopped, it calls
 * OnClose on each frame in which Count equals RemainCount.
 */
namespace com.quaretra.project.app.view.sub
{
	using UnityEngine;
	using Ext.Unity3D;
	public class ParticleEngine : Pool
	{
		public enum SPACE
		{
			World,
			Local,
		}
		[SerializeField] private RectTransform cachedRectTransform;
		[SerializeField] private float emissionRate = 100.0f;
		[SerializeField] private float duration = 5.0f;
		[SerializeField] private bool looping = true;
		[SerializeField] private bool autoPlay = true;
		[SerializeField] private Vector2 showLimitRect;
		[SerializeField] private ParticleCache.Info[] particleInfo;
		public RectTransform CachedRectTransform
		{
			get
			{
				if(!this.cachedRectTransform)
				{
					this.cachedRectTransform = this.GetComponent<RectTransform>();
				}
				return this.cachedRectTransform;
			}
		}
		[SerializeField] private SPACE space;
		[SerializeField] private RectTransform targetRectTransform;
		public RectTransform TargetRectTransform
		{
			get { return this.targetRectTransform; }
			set { this.targetRectTransform = value; }
		}
		private bool isPlaying;
		private Coroutine coroutine;
		private float startDuration;

		private void Start()
		{
			if(this.autoPlay)
			{
				this.Play();
			}
		}

		private void Update()
		{
			if(this.isPlaying)
			{
				var now = Time.unscaledTime;
				var durationRate = Mathf.Clamp01((now - this.startDuration) / this.duration);
				if(durationRate == 1.0f)
				{
					if(this.looping)
					{
						this.startDuration = Time.unscaledTime;
					}
					else
					{
						this.Stop();
					}
				}
			}
			else
			{
				if(this.Count == this.RemainCount)
				{
					this.OnClose();
				}
			}
		}

		public void Stop(bool isHide = false)
		{
			this.isPlaying = false;
			if(isHide)
			{
				this.HideAll();
			}
			if(this.coroutine != null)
			{
				CoroutineTaskManager.RemoveTask(this.coroutine);
				this.coroutine = null;
			}
		}

		public void Play(bool isForcePlay = false)
		{
			// A second Play while already playing does nothing unless it is forced; a forced Play
			// restarts from a hidden pool.
			if(this.isPlaying && isForcePlay == false)
			{
				return;
			}
			this.HideAll();
			this.isPlaying = true;
			this.startDuration = Time.unscaledTime;
			this.coroutine = CoroutineTaskManager.AddTask(this.OnPlayTask());
		}

		private System.Collections.IEnumerator OnPlayTask()
		{
			// With looping set, this loop ends only when Stop removes the task.
			while(this.looping || this.isPlaying)
			{
				if(0 < this.RemainCount)
				{
					RectTransform target = null;
					// Only World gives particles a parent to follow and to mirror against; Local
					// leaves target null.
					switch(this.space)
					{
						case SPACE.World:
							if(this.targetRectTransform == null)
							{
								this.targetRectTransform = this.CachedRectTransform;
							}
							target = this.targetRectTransform;
							break;
					}
					var particleInfo = this.GetParticleInfo();
					var nextIndex = this.NextIndex;
					var cache = ShowCache(nextIndex) as ParticleCache;
					if(null != cache)
					{
						cache.Play(target, particleInfo, this.showLimitRect);
					}
				}
				// An emissionRate of 100 waits 0.01 s between spawns.
				yield return new WaitForSeconds(1.0f / this.emissionRate);
			}
		}

		private ParticleCache.Info GetParticleInfo()
		{
			var max = 0;
			for(var i = 0; i < this.particleInfo.Length; i++)
			{
				max += this.particleInfo[i].probability;
			}
			var total = 0;
			var temp = 0;
			// Weighted pick. With probabilities 100 and 50, max is 150; the integer draw from 0 to
			// 149 returns the first entry for 0–99 and the second for 100–149.
			var random = UnityEngine.Random.Range(0, max);
			for(var i = 0; i < this.particleInfo.Length; i++)
			{
				var info = this.particleInfo[i];
				if(info == null) continue;
				temp = total + info.probability;
				if(total <= random && random < temp)
				{
					return info;
				}
				total += info.probability;
			}
			// Reached when every weight is zero or the array is empty; ParticleCache.Play then
			// uses its defaults.
			return null;
		}

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		protected virtual void OnClose()
		{
			
		}
	}
}
