// Stand-in for the Unity engine (UnityEngine): the Java bridge of Android players. This stand-in
// runs on no Android device, so every call throws, as the engine does off Android.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public T Call<T>(string methodName, params object[] args) { throw NoAndroid(); }

		protected static Exception NoAndroid() { return new PlatformNotSupportedException("AndroidJavaObject: not an Android player"); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { throw NoAndroid(); }

		public T GetStatic<T>(string fieldName) { throw NoAndroid(); }

		public T CallStatic<T>(string methodName, params object[] args) { throw NoAndroid(); }
	}
}
