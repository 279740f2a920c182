using System.Globalization;
using System.Text.RegularExpressions;

namespace Ext.String
{
	public static class StringExtension
	{
		static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

		/// <summary>
		/// 정수를 digitCount 자리마다 쉼표로 끊는다. 예: 1234567 은 "1,234,567".
		/// </summary>
		public static string ToCommaSeparatedStringI(this long value, int digitCount = 3)
		{
			return value.ToString("#,0", GroupFormat(digitCount));
		}

		public static string ToCommaSeparatedStringI(this int value, int digitCount = 3)
		{
			return ToCommaSeparatedStringI((long)value, digitCount);
		}

		/// <summary>
		/// 실수를 세 자리마다 쉼표로 끊고, 소수는 둘째 자리까지 (끝의 0 은 뺀다). 예: 0.5f 는 "0.5".
		/// </summary>
		public static string ToCommaSeparatedStringF(this float value)
		{
			return value.ToString("#,0.##", GroupFormat(3));
		}

		static NumberFormatInfo GroupFormat(int digitCount)
		{
			var format = (NumberFormatInfo)NumberFormatInfo.InvariantInfo.Clone();
			format.NumberGroupSeparator = ",";
			format.NumberGroupSizes = new[] { digitCount };
			return format;
		}

		/// <summary>
		/// 길이(문자 수)가 min 이상 max 이하인가. null 은 길이 0 으로 본다.
		/// </summary>
		public static bool IsValidLength(this string text, int min, int max)
		{
			int length = null == text ? 0 : text.Length;
			return min <= length && length <= max;
		}

		/// <summary>
		/// IsValidLength 와 같되, 보이는 글자 단위로 센다 (서로게이트 쌍이나 결합 문자는 한 글자).
		/// </summary>
		public static bool IsValidLengthEx(this string text, int min, int max)
		{
			int length = null == text ? 0 : new StringInfo(text).LengthInTextElements;
			return min <= length && length <= max;
		}

		/// <summary>
		/// "이름@도메인.최상위" 꼴이고 공백이 없는가.
		/// </summary>
		public static bool IsValidEmail(this string text)
		{
			return null != text && EmailPattern.IsMatch(text);
		}

		/// <summary>
		/// 비밀번호는 공백 없는 반각 영숫자와 기호(0x21-0x7E)로만 이루어진다.
		/// </summary>
		public static bool isValidPassword(this string text)
		{
			if (string.IsNullOrEmpty(text))
				return false;

			foreach (char c in text)
			{
				if (c < '!' || '~' < c)
					return false;
			}
			return true;
		}
	}
}
