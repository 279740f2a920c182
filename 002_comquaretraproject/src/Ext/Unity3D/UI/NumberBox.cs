using UnityEngine;
using UnityEngine.UI;

namespace Ext.Unity3D.UI
{
	/// <summary>
	/// 수를 숫자 스프라이트(0-9)로 보인다. digits 는 낮은 자리부터이며, 수의 자릿수만큼만 켜진다.
	/// </summary>
	public class NumberBox : MonoBehaviour
	{
		[SerializeField] Image[] digits = new Image[0];
		[SerializeField] SpritesComponent numberSprites = null;
		uint value;

		public uint Value
		{
			get { return value; }
			set
			{
				this.value = value;
				uint rest = value;
				for (int i = 0; i < digits.Length; ++i)
				{
					bool isShown = 0 == i || 0 < rest;
					digits[i].gameObject.SetActive(isShown);
					if (isShown)
						digits[i].sprite = numberSprites.GetSprite((int)(rest % 10));
					rest /= 10;
				}
			}
		}
	}
}
