using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 다국어 문자열. 로케일 테이블(Storage&lt;int, LocaleData&gt;)의 한 줄은 언어(Language 의 값)별 문자열 배열이다.
	/// </summary>
	public static class LocaleControl
	{
		/// <summary>
		/// 빌드 언어의 이름 (LanguageBuiltInType 과 견준다).
		/// </summary>
		public static class LANGUAGE_BUILT_IN_TYPE
		{
			public const Language JA = Language.jaJP;
		}

		public static bool IsOpened { get; private set; }

		public static void Open()
		{
			Close();
			IsOpened = true;
		}

		public static void Close()
		{
			IsOpened = false;
		}

		/// <summary>
		/// 지금 쓰는 언어. 정하기 전에는 빌드 언어.
		/// </summary>
		public static short LanguageCode
		{
			get { return languageCode ?? (short)VersionControl.BuildLanguage; }
			set { languageCode = value; }
		}
		static short? languageCode;

		public static Language LanguageBuiltInType { get { return (Language)LanguageCode; } }

		public static string GetString(int key)
		{
			return GetStringWantlang(key, LanguageCode);
		}

		/// <summary>
		/// 문자열이 없으면 defaultText.
		/// </summary>
		public static string GetString(int key, string defaultText)
		{
			return GetString(key) ?? defaultText;
		}

		/// <summary>
		/// 문자열 키(숫자)면 그 문자열, 키가 아니거나 문자열이 없으면 text 그대로.
		/// </summary>
		public static string TryParseString(string text)
		{
			int key;
			return int.TryParse(text, out key) ? GetString(key) ?? text : text;
		}

		/// <summary>
		/// 지정한 언어의 문자열. 키가 없거나 그 언어의 문자열이 없으면 null.
		/// </summary>
		public static string GetStringWantlang(int key, short language)
		{
			var data = Storage<int, LocaleData>.Find(key);
			return null != data && null != data.value && 0 <= language && language < data.value.Length ? data.value[language] : null;
		}
	}
}
