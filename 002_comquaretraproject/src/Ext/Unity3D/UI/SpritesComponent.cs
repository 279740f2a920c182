/*
 * Sprites picked by index or by name from an inspector-set array; misses return null instead of
 * throwing.
 */
using System;
using UnityEngine;

namespace Ext.Unity3D.UI
{
	[Serializable]
	public class SpriteCache
	{
		public Sprite sprite;
	}

	/// <summary>
	/// 번호나 이름으로 고르는 스프라이트 표. 없는 번호나 이름은 null 이다.
	/// </summary>
	public class SpritesComponent : MonoBehaviour
	{
		[SerializeField] SpriteCache[] sprites = new SpriteCache[0];

		public SpriteCache GetSpriteCache(int index)
		{
			return 0 <= index && index < sprites.Length ? sprites[index] : null;
		}

		public Sprite GetSprite(int index)
		{
			var cache = GetSpriteCache(index);
			return null != cache ? cache.sprite : null;
		}

		public Sprite GetSprite(string name)
		{
			foreach (var cache in sprites)
			{
				// Skips null holders and holders without a sprite; with duplicate names, the
				// earliest entry in the array wins.
				if (null != cache && cache.sprite && cache.sprite.name == name)
					return cache.sprite;
			}
			return null;
		}
	}
}
