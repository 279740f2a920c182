// Stand-in for the native system bridge plugin (SystemBridgeCS): the strings it would copy out of the
// native side come from SystemBridge.json beside the program, which stubs/GameServer reads too.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

public static class SystemBridgeCS
{
	public delegate int CopysCallback(int key, IntPtr buffer, int bufferSize);

	static JObject settings;
	static CopysCallback copys;

	static JObject Settings
	{
		get
		{
			if (settings == null)
				settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SystemBridge.json")));
			return settings;
		}
	}

	public static string CopyStringManaged(int key, int length)
	{
		string value = (string)Settings[key.ToString()];
		if (value == null) return null;
		return value.Length > length ? value.Substring(0, length) : value;
	}

	public static string BundleVersion { get { return (string)Settings["BundleVersion"]; } }

	public static int BundleVersionCode { get { return (int)Settings["BundleVersionCode"]; } }

	public static void sysb_regist_copys(CopysCallback callback) { copys = callback; }
}
