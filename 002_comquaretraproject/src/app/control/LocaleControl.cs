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
		/// 지정한 언어의 문자열. 키가 없거나 그 언어의 문자열이 없으면 null.
		/// </summary>
		public static string GetStringWantlang(int key, short language)
		{
			var data = Storage<int, LocaleData>.Find(key);
			return null != data && null != data.value && 0 <= language && language < data.value.Length ? data.value[language] : null;
		}
	}
}
