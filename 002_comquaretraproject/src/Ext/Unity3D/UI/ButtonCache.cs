using UnityEngine;
using UnityEngine.UI;

namespace Ext.Unity3D.UI
{
	/// <summary>
	/// 버튼과 그 글자, 바탕(Box), 가격 글자와 바탕(PriceBox), 반짝이는 효과(sweep)를 함께 쥔 UI 오브젝트. 버튼은 자기 오브젝트의 것이다.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class ButtonCache : UICache
	{
		[SerializeField] Button button;
		[SerializeField] Text text = null;
		[SerializeField] Image box = null;
		[SerializeField] Text price = null;
		[SerializeField] Image priceBox = null;
		[SerializeField] GameObject sweep = null;

		public Button Button
		{
			get { return button ? button : (button = GetComponent<Button>()); }
		}

		public Image Box { get { return box; } }
		public Image PriceBox { get { return priceBox; } }

		public string Text
		{
			get { return text.text; }
			set { text.text = value; }
		}

		public string Price
		{
			set { price.text = value; }
		}

		public bool Interactable
		{
			get { return Button.interactable; }
			set { Button.interactable = value; }
		}

		/// <summary>
		/// 버튼 위를 훑는 효과를 켜고 끈다.
		/// </summary>
		public bool IsSweep
		{
			set { sweep.SetActive(value); }
		}
	}
}
