// Stand-in for the native system bridge plugin (SystemBridgeCS): the strings it would copy out of the
// native side come from SystemBridge.json beside the program, which stubs/GameServer reads too.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

public static class SystemBridgeCS
{
	public delegate int CopysCallback(int key, IntPtr buffer, int bufferSize);

	static readonly JObject Settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SystemBridge.json")));

	public static string CopyStringManaged(int key, int length)
	{
		string value = (string)Settings[key.ToString()];
		if (value == null) return null;
		return value.Length > length ? value.Substring(0, length) : value;
	}

	public static string BundleVersion { get { return (string)Settings["BundleVersion"]; } }

	public static int BundleVersionCode { get { return (int)Settings["BundleVersionCode"]; } }

	/// <summary>The native side's copy function is not needed: the strings come from the settings file.</summary>
	public static void sysb_regist_copys(CopysCallback callback) { }
}
