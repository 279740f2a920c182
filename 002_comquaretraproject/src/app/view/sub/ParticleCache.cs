/*
 * Animates one pooled UI particle. Play draws its lifetime, flash period, speed, spawn radius,
 * size and spin from an Info's ranges and resets every timer. Update then moves and spins the
 * particle each frame and drives canvasGroup.alpha through fade in, fade out and flashing, all on
 * unscaled time. The particle returns itself to its pool through HideCache when its life runs out
 * or it crosses showLimitRect.
 */
namespace com.quaretra.project.app.view.sub
{
	using UnityEngine;
	using Ext.Unity3D;
	using Ext.Unity3D.UI;
	using Ext.Unity3D.UI.Pool;
	public class ParticleCache : ImageCache
	{
		[System.Serializable]
		public class Info
		{
			public float fadeInTime;
			public float fadeOutTime;
			public float minLifeTime = 1.0f;
			public float maxLifeTime = 5.0f;
			public float minFlashTime;
			public float maxFlashTime;
			public float minSpeed = 1.0f;
			public float maxSpeed = 5.0f;
			public float minRadius;
			public float maxRadius;
			public float minSize = 1.0f;
			public float maxSize = 2.0f;
			public float minRotateSpeed;
			public float maxRotateSpeed;
			public int probability = 100;
			public Sprite sprite;
		}
		[SerializeField] private CanvasGroup canvasGroup;
		private Transform parent;
		private Vector3 startPosition;
		private Vector2 distance;
		private float startLifeTime;
		private float lifeTime;
		private bool isFadeIn;
		private float startFadeInTime;
		private float fadeInTime;
		private bool isFadeOut;
		private float startFadeOutTime;
		private float fadeOutTime;
		private bool isFlash;
		private float startFlashTime;
		private float flashTime;
		private float rotate;
		private float rotateSpeed;
		/// <summary>
		/// Half-extents around the origin; a zero vector turns the bounds check off.
		/// </summary>
		private Vector2 showLimitRect;

		public ParticleCache()
		{
			
		}

		private void Update()
		{
			// Subtracts the parent's movement since Play. A parent that starts at x 100 and moves
			// to 120 puts this transform at x -20.
			if(this.parent)
			{
				var x = this.startPosition.x - this.parent.localPosition.x;
				var y = this.startPosition.y - this.parent.localPosition.y;
				this.transform.SetLocalPositionXY(x, y);
			}
			var now = Time.unscaledTime;
			var localPosition = this.Image.transform.localPosition;
			// distance is added once per frame and is not scaled by frame time.
			localPosition.x += this.distance.x;
			localPosition.y += this.distance.y;
			this.Image.transform.localPosition = localPosition;
			this.rotate += this.rotateSpeed;
			// Keeps the accumulated angle within one turn.
			if(360.0f < this.rotate){
				this.rotate -= 360.0f;
			}
			var quaternion = Quaternion.identity;
			quaternion.eulerAngles = new Vector3(0.0f, 0.0f, this.rotate);
			// A Slerp factor of 1 yields the target rotation outright.
			this.Image.transform.rotation = Quaternion.Slerp(this.Image.transform.rotation, quaternion, 1.0f);
			var isHide = false;
			if(this.showLimitRect != Vector2.zero)
			{
				var posX = Mathf.Abs(localPosition.x);
				var posY = Mathf.Abs(localPosition.y);
				if(this.showLimitRect.x <= posX || this.showLimitRect.y <= posY)
				{
					isHide = true;
				}
			}
			this.FadeIn(now);
			this.FadeOut(now);
			this.UpdateFlash(now);
			// A lifetime of zero or less counts as finished, so such a particle is hidden on its
			// first Update.
			var lifeRate = 0.0f < this.lifeTime ? Mathf.Clamp01((now - this.startLifeTime) / this.lifeTime) : 1.0f;
			if(lifeRate == 1.0f || isHide == true)
			{
				this.Pool.HideCache(this.Index);
			}
		}

		private void FadeIn(float now)
		{
			if(this.isFadeIn == false) return;
			// Alpha rises linearly from 0 to 1. With a 2 s fade-in, alpha is 0.5 one second after
			// Play.
			var rate = 0.0f < this.fadeInTime ? Mathf.Clamp01((now - this.startFadeInTime) / this.fadeInTime) : 1.0f;
			this.canvasGroup.alpha = rate;
			if(rate == 1.0f)
			{
				this.isFadeIn = false;
			}
		}

		private void FadeOut(float now)
		{
			if(this.isFadeOut == false) return;
			// Waits for startFadeOutTime, which Play sets so that alpha reaches 0 exactly as the
			// life ends.
			if(now < this.startFadeOutTime) return;
			var rate = 0.0f < this.fadeOutTime ? Mathf.Clamp01((now - this.startFadeOutTime) / this.fadeOutTime) : 1.0f;
			this.canvasGroup.alpha = 1.0f - rate;
			if(rate == 1.0f)
			{
				this.isFadeOut = false;
			}
		}

		private void UpdateFlash(float now)
		{
			// Flashing pauses during the fade-in and after the fade-out has begun, so the fades
			// control alpha then.
			if(this.isFadeIn == true) return;
			if(this.isFadeOut == true && now >= this.startFadeOutTime) return;
			// Alternates half-cycles of flashTime: alpha ramps up while isFlash is true, then
			// ramps down. Each half restarts the clock when it ends.
			if(0.0f < this.flashTime)
			{
				var rate = Mathf.Clamp01((now - this.startFlashTime) / this.flashTime);
				if(this.isFlash == true)
				{
					this.canvasGroup.alpha = rate;
					
					if(rate == 1.0f)
					{
						this.startFlashTime = now;
						this.isFlash = false;
					}
				}
				else
				{
					this.canvasGroup.alpha = 1.0f - rate;
					if(rate == 1.0f)
					{
						this.startFlashTime = now;
						this.isFlash = true;
					}
				}
			}
		}

		public void Play(RectTransform parent, Info info, Vector2 showLimitRect)
		{
			var now = Time.unscaledTime;
			this.transform.SetLocalPositionXY(0,0);
			this.parent = parent;
			if(null != parent)
			{
				this.startPosition = parent.localPosition;
			}
			var fadeInTime = 0.0f;
			var fadeOutTime = 0.0f;
			var lifeTime = 1.0f;
			var flashTime = 0.0f;
			var speed = 1.0f;
			var radius = 0.0f;
			var rotateSpeed = 1.0f;
			var size = 1.0f;
			var sprite = (Sprite)null;
			if(null != info)
			{
				fadeInTime = info.fadeInTime;
				fadeOutTime = info.fadeOutTime;
				// A range is sampled only when min is below max; otherwise min is used, so equal
				// or reversed bounds give a fixed value.
				lifeTime = info.minLifeTime < info.maxLifeTime ? Random.Range(info.minLifeTime, info.maxLifeTime) : info.minLifeTime;
				flashTime = info.minFlashTime < info.maxFlashTime ? Random.Range(info.minFlashTime, info.maxFlashTime) : info.minFlashTime;
				radius = info.minRadius < info.maxRadius ? Random.Range(info.minRadius, info.maxRadius) : info.minRadius;
				speed = info.minSpeed < info.maxSpeed ? Random.Range(info.minSpeed, info.maxSpeed) : info.minSpeed;
				size = info.minSize < info.maxSize ? Random.Range(info.minSize, info.maxSize) : info.minSize;
				rotateSpeed = info.minRotateSpeed < info.maxRotateSpeed ? Random.Range(info.minRotateSpeed, info.maxRotateSpeed) : info.minRotateSpeed;
				sprite = info.sprite;
			}
			// With no fade-in, the particle appears at full alpha at once.
			this.canvasGroup.alpha = 0.0f < fadeInTime ? 0.0f : 1.0f;
			this.isFadeIn = 0.0f < fadeInTime ? true : false;
			this.startFadeInTime = now;
			this.fadeInTime = fadeInTime;
			this.isFadeOut = 0.0f < fadeOutTime ? true : false;
			// Example: a 3 s lifetime with a 1 s fade-out starts the fade 2 s after Play.
			this.startFadeOutTime = now + lifeTime - fadeOutTime;
			this.fadeOutTime = fadeOutTime;
			this.startLifeTime = now;
			this.lifeTime = lifeTime;
			this.isFlash = 0.0f < flashTime ? true : false;
			this.startFlashTime = now;
			this.flashTime = flashTime;
			// The integer overload gives a whole-degree heading from 0 to 359. That heading sets
			// both the drift direction and the spawn offset.
			var direction = Random.Range(0, 360);
			var rad = direction * Mathf.Deg2Rad;
			var x = Mathf.Cos(rad);
			var y = Mathf.Sin(rad);
			this.distance = new Vector2(x * speed, y * speed);
			var pos = new Vector2(x * radius, y * radius);
			// An offset on or beyond the parent rect's edge is mirrored once on that axis. With
			// radius 50 at 0 degrees and xMax 40, x becomes -50.
			if(null != parent)
			{
				if(pos.x <= parent.rect.xMin || parent.rect.xMax <= pos.x)
				{
					pos.x *= -1;
				}
				if(pos.y <= parent.rect.yMin || parent.rect.yMax <= pos.y)
				{
					pos.y *= -1;
				}
			}
			this.Image.transform.localPosition = pos;
			this.Image.transform.localScale = new Vector2(size, size);
			this.rotate = 0.0f;
			this.rotateSpeed = rotateSpeed;
			if(null != sprite)
			{
				this.Image.sprite = sprite;
				this.Image.MakePixelPerfect();
			}
			this.showLimitRect = showLimitRect;
		}
	}
}
