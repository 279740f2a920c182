using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 다국어 문자열. 로케일 테이블(Storage&lt;int, LocaleData&gt;)의 한 줄은 언어(Language 의 값)별 문자열 배열이다.
	/// 내려받은 테이블이 열리기 전(언어 선택, 약관, 데이터 받기와 그 실패)에는 앱에 들어 있는 테이블(Open 이 읽는다)의 문자열을 쓴다.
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

		/// <summary>
		/// 앱에 들어 있는 로케일 테이블 (LocaleData 의 JSON 배열).
		/// </summary>
		static readonly string PATH_BUILTIN_LOCALE = AssetPathControl.PATH_FOLDER_BUILTIN + "lcd.bin";

		static readonly Dictionary<int, LocaleData> BuiltIn = new Dictionary<int, LocaleData>();

		public static bool IsOpened { get; private set; }

		/// <summary>
		/// 앱에 들어 있는 테이블을 읽는다. 읽지 못하면 기록만 하고, 내려받은 테이블의 문자열만 쓴다.
		/// </summary>
		public static void Open()
		{
			Close();
			IsOpened = true;

			try
			{
				foreach (var data in JsonConvert.DeserializeObject<LocaleData[]>(File.ReadAllText(PATH_BUILTIN_LOCALE, Encoding.UTF8)))
					BuiltIn[data.code32] = data;
			}
			catch (System.Exception e)
			{
				Debug.LogWarning(e);
			}
		}

		public static void Close()
		{
			IsOpened = false;
			BuiltIn.Clear();
		}

		/// <summary>
		/// 지금 쓰는 언어 (PlayerPrefs 에 두어 다음 시작에도 쓴다). 정하기 전에는 빌드 언어.
		/// </summary>
		public static short LanguageCode
		{
			get { return (short)PlayerPrefs.GetInt("language", (short)VersionControl.BuildLanguage); }
			// 씬을 넘어 남는 상단 바의 리그 클래스명도 새 언어로
			set { PlayerPrefs.SetInt("language", value); Ext.Event.BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.league", null); }
		}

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
			if (null == data)
				BuiltIn.TryGetValue(key, out data);
			return null != data && null != data.value && 0 <= language && language < data.value.Length ? data.value[language] : null;
		}
	}
}
