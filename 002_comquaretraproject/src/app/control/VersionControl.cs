/*
 * Holds build-time settings and version information. A BuildConfig is loaded lazily from the
 * Data/build text resource as JSON, or filled with defaults when that resource is absent, and most
 * static properties read or write its fields. Server selection adds two overrides on top of the
 * configured server type: a redirect honoured by ServerType, ServerCode and ServerNumber, and a
 * separate display override used only by DisplayServerCode. Open clears the redirect and forces
 * the config to load, while the version helpers build and compare dotted version strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using com.quaretra.project.client.model.type;

/// <summary>
/// 앱 버전 및 빌드 번호, 클라이언트 빌드시 주요 값을 관리한다.
/// </summary>
namespace com.quaretra.project.app.control
{
    public static class VersionControl
    {
        ////////////////////////////////////////////////
        // Tapjoy SDK Key

        public const string TapjoySDKKeyAndroid_Real = "YOUR_TAPJOY_SDK_KEY_ANDROID";
        public const string TapjoySDKKeyAndroid_Dev = "YOUR_TAPJOY_SDK_KEY_ANDROID";
        public const string TapjoySDKKeyIOS_Real = "YOUR_TAPJOY_SDK_KEY_IOS";
        public const string TapjoySDKKeyIOS_Dev = "YOUR_TAPJOY_SDK_KEY_IOS";
        ////////////////////////////////////////////////



        public class BuildConfig
        {
            /// <summary>
            /// These initialisers are the values used when the build resource is missing or when
            /// its JSON leaves a field out.
            /// </summary>
            public int buildNumber = 0;
            public SERVER_TYPE serverType = SERVER_TYPE.Dev;
            public bool useSelectableServer = false;
            public Channel channel;
            public bool useChannel = false;
            public TAPJOY_TYPE tapjoyType = TAPJOY_TYPE.None;
            public bool tapjoyDebugMode = false;

            public int versionBuiltIn = 1;
            public Language buildLanguage = Language.koKR;

            public BuildConfig() {}

            public override string ToString()
            {
                // Returns the whole config as indented JSON, including enum values as numbers.
                return JsonConvert.SerializeObject(this, Formatting.Indented).ToString();
            }
        }

        /// <summary>
        /// The numeric values matter: ServerNumber is the value plus one, so Qa gives 2.
        /// </summary>
        public enum SERVER_TYPE : int
        {
            Dev = 0,
            Qa = 1,
            Deploy = 2,
            Real = 3,
            Local = 4,
        }

        public enum TAPJOY_TYPE : int
        {
            None = 0,
            Real,
            Dev,
        }


        ////////////////////////////////////////////////
        #region ServerType Pack
        public static bool IsDisplayServerDatas = false;
        public static SERVER_TYPE DisplayServerType = SERVER_TYPE.Dev;
        /// <summary>
        /// Every SERVER_TYPE member has an entry here, so lookups by a defined enum value always
        /// find a code.
        /// </summary>
        public static readonly Dictionary<SERVER_TYPE, string> ServerCodeMap = new Dictionary<SERVER_TYPE, string>()
        {
            { SERVER_TYPE.Dev,  "dev" },
            { SERVER_TYPE.Qa,  "qa" },
            { SERVER_TYPE.Deploy,  "deploy" },
            { SERVER_TYPE.Real,  "real" },
            { SERVER_TYPE.Local,  "local" },
        };

        public static Channel TargetDevice
        {
            // Always returns ANDROID; nothing in this code consults the running platform.
            get { return Channel.ANDROID; }
        }

        /// <summary>
        /// Turns off the display override; DisplayServerCode then falls back to the configured
        /// server type.
        /// </summary>
        public static void ClearDisplayRedirectServerDatas()
        {
            IsDisplayServerDatas = false;
            DisplayServerType = SERVER_TYPE.Dev;
        }

        public static string DisplayServerCode
        {
            get
            {
                // The display override affects only this code string and never changes ServerType.
                if (IsDisplayServerDatas) return ServerCodeMap[DisplayServerType];
                else return ServerCodeMap[Config.serverType];
            }
        }

        private static bool _isDeployAccess = false;
        public static bool IsRedirectedServerDatas = false;
        public static SERVER_TYPE RedirectedServerType = SERVER_TYPE.Dev;

        public static bool IsLessClientVersion = false;

        /// <summary>
        /// Returns the redirected type while a redirect is active, otherwise the configured type.
        /// </summary>
        public static SERVER_TYPE ServerType
        {
            get
            {
                if (IsRedirectedServerDatas) return RedirectedServerType;
                else return Config.serverType;
            }

            // The config is written even during a redirect, so the new value remains in effect
            // after ClearRedirectServerDatas. While a redirect is active, the redirect target is
            // updated as well.
            set
            {
                if (IsRedirectedServerDatas) RedirectedServerType = value;
                if (value != Config.serverType)
                {
                    Config.serverType = value;
                }
            }
        }

        public static string ServerCode
        {
            get { return ServerCodeMap[ServerType]; }
        }

        public static int ServerNumber
        {

            // Example: Real (3) gives 4, and Dev (0) gives 1.
            get { return (int)ServerType + 1; }
        }

        public static bool IsDeployAccess
        {
            get { return _isDeployAccess; }
            set { _isDeployAccess = value; }
        }

        public static bool IsSelectableServer
        {
            get { return Config.useSelectableServer; }
            set { Config.useSelectableServer = value; }
        }

        /// <summary>
        /// Drops the redirect, so ServerType reads the config value again.
        /// </summary>
        public static void ClearRedirectServerDatas()
        {
            IsRedirectedServerDatas = false;
            RedirectedServerType = SERVER_TYPE.Dev;
        }

        public static Language BuildLanguage
        {
            get { return Config.buildLanguage; }
            set
            {
                if (value != Config.buildLanguage)
                {
                    Config.buildLanguage = value;
                }
            }
        }
        #endregion

        ////////////////////////////////////////////////
        #region App Version

        //NOTE: 앱 버전(진짜 앱버전, 클라이언트 버전이 아님) (예 : 1.0.0)
        private static string VersionString_ = null;
        /// <summary>
        /// The bundle version is read once from SystemBridgeCS and cached; later reads return the
        /// cached string.
        /// </summary>
        public static string VersionString
        {
            get
            {
                if (VersionString_ == null)
                {
                    VersionString_ = SystemBridgeCS.BundleVersion;
                }
                return VersionString_;
            }
        }
        public static int BuildNumber
        {
            get { return Config.buildNumber; }
            set
            {
                if (value != Config.buildNumber)
                {
                    Config.buildNumber = value;
                }
            }
        }

        //NOTE: 빌드 넘버, 플랫폼에서 지원하는 버전 숫자(android/ios int형, android(versionCode) ios(build number from bundleversion))
        public static int VersionPlatform
        {
            get { return SystemBridgeCS.BundleVersionCode; }
        }

        //NOTE: 빌드시 부여되는 빌트인 버전. asset서버에서 asset버전을 읽어 오기전에 1번 참조됨.
        public static int VersionBuiltIn
        {
            get { return Config.versionBuiltIn; }
            set
            {
                if (value != Config.versionBuiltIn)
                {
                    Config.versionBuiltIn = value;
                }
            }
        }

        //NOTE: 앱에서 참조하는 common.jar 의 Native API 버전 숫자
        public static int VersionClientApi
        {
            get { return client.Client.apiVersion; }
        }

        //NOTE: 앱에서 참조하는 common.jar 의 Native API 하위 Asset 버전 숫자
        public static int VersionClientAsset
        {
            get { return client.Client.assetVersion; }
        }

        #endregion App Version


        #region Additional Client Infomation
        
        public static TAPJOY_TYPE TapjoyTypeValue
        {
            get { return Config.tapjoyType; }
        }

        public static bool TapjoyDebug
        {
            get { return Config.tapjoyDebugMode; }
        }

        public static string ToTapjoyStr(TAPJOY_TYPE tjType)
        {
            return tjType.ToString().ToLower();
        }

        /// <summary>
        /// Compares up to three dot-separated numeric parts, treating missing parts as 0. Returns
        /// true only when the cutline is strictly newer than the app version: cutline 1.2.0 against
        /// app 1.1.9 gives true, while 1.2 against 1.2.0 gives false. A non-numeric part makes
        /// int.Parse throw.
        /// </summary>
        public static bool IsLessVersion(string cutlineVersion)
        {
            string[] temp = cutlineVersion.Split('.');
            int cutlineMain = 0 < temp.Length ? int.Parse(temp[0]) : 0;
            int cutlineMajor = 1 < temp.Length ? int.Parse(temp[1]) : 0;
            int cutlineMinor = 2 < temp.Length ? int.Parse(temp[2]) : 0;

            temp = VersionString.Split('.');
            int clientMain = 0 < temp.Length ? int.Parse(temp[0]) : 0;
            int clientMajor = 1 < temp.Length ? int.Parse(temp[1]) : 0;
            int clientMinor = 2 < temp.Length ? int.Parse(temp[2]) : 0;

            if (cutlineMain > clientMain) return true;

            if (cutlineMain == clientMain)
            {
                if (cutlineMajor > clientMajor) return true;

                // Minor is compared only when both main and major parts are equal.
                if ((cutlineMajor == clientMajor) && (cutlineMinor > clientMinor)) return true;
            }
            return false;
        }

        /// <summary>
        /// One builder is shared by both version-string properties, and each clears it before
        /// appending.
        /// </summary>
        private static StringBuilder sbVersionDetail = null;

        public static string VersionStringDistribution
        {
            get
            {
                if (sbVersionDetail == null)
                    sbVersionDetail = new StringBuilder(128);
                sbVersionDetail.Length = 0;

                sbVersionDetail.Append(VersionString);
                return sbVersionDetail.ToString();
            }
        }

        public static string VersionStringDevelopment
        {
            get
            {
                if (sbVersionDetail == null)
                    sbVersionDetail = new StringBuilder(32);
                sbVersionDetail.Length = 0;

                // Example: app 1.2.3, build 45, platform code 67, built-in 1 and API 8 on the dev
                // server, with Tapjoy None and debug off, gives "1.2.3.45.67.1.8.dev-tj-none".
                sbVersionDetail.Append(VersionString).Append('.').Append(BuildNumber).Append('.').Append(VersionPlatform).Append('.').Append(VersionBuiltIn).Append('.').Append(VersionClientApi).Append('.');

                // In selectable-server builds, the literal "select" takes the place of the server
                // code.
                if (Config.useSelectableServer)
                    sbVersionDetail.Append("select");
                else
                    sbVersionDetail.Append(DisplayServerCode);

                sbVersionDetail.Append('-').Append("tj");
                sbVersionDetail.Append('-').Append(ToTapjoyStr(TapjoyTypeValue));
                if (TapjoyDebug) sbVersionDetail.Append('-').Append("debug");

                return sbVersionDetail.ToString();
            }
        }

        #endregion Additional Client Infomation


        /// <summary>
        /// Resets any server redirect and makes sure the build config is loaded before other reads.
        /// </summary>
        public static void Open()
        {
            ClearRedirectServerDatas();
            // Reading Config here triggers the lazy load; the local variable itself is not used.
            var config = Config;  // Need : first Load Config();
        }

        ////////////////////////////////////////////////
        #region Custom Define, native interface
        static BuildConfig Config_ = null;

        static BuildConfig Config
        {
            get
            {
                if (Config_ == null) Config_ = __InternalLoadConfig();
                return Config_;
            }
        }

        /// <summary>
        /// Reads the Data/build text resource and deserialises it as JSON, or returns a default
        /// BuildConfig when the resource is absent. Config caches the first result, so a direct
        /// call returns a new instance that the other properties do not use.
        /// </summary>
        public static BuildConfig __InternalLoadConfig()
        {
            BuildConfig config = null;

            TextAsset srcConfig = Resources.Load<TextAsset>("Data/build");
            if (null != srcConfig)
            {
                config = JsonConvert.DeserializeObject<BuildConfig>(srcConfig.text);
            }
            else
            {   // 기본값
                config = new BuildConfig();
            }

            return config;
        }
        #endregion Custom Define, native interface
    }
}
