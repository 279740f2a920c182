using System.Collections.Generic;
using UnityEngine.UI;

namespace Ext.Unity3D.UI.Input
{
	/// <summary>
	/// 입력할 수 있는 글자를 코드 범위로 제한한 InputField. 범위는 모든 InputFieldExt 가 함께 쓰며, 하나도 없으면 제한하지 않는다.
	/// InputField 가 그렇듯 입력되는 글자만 거르고, 코드가 넣는 text 는 거르지 않는다.
	/// </summary>
	public class InputFieldExt : InputField
	{
		static readonly List<KeyValuePair<int, int>> ValidRanges = new List<KeyValuePair<int, int>>();

		public static void AddVaildDataRange(int min, int max)
		{
			ValidRanges.Add(new KeyValuePair<int, int>(min, max));
		}

		public static void ClearVaildData()
		{
			ValidRanges.Clear();
		}

		protected override void Awake()
		{
			base.Awake();
			onValidateInput += OnValidateInput;
		}

		/// <summary>
		/// 범위 밖의 글자는 '\0' 으로 바꾸어 버린다.
		/// </summary>
		static char OnValidateInput(string text, int charIndex, char addedChar)
		{
			if (0 == ValidRanges.Count)
				return addedChar;

			foreach (var range in ValidRanges)
			{
				if (range.Key <= addedChar && addedChar <= range.Value)
					return addedChar;
			}
			return '\0';
		}
	}
}
