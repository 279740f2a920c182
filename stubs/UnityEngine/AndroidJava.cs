// Stand-in for the Unity engine (UnityEngine): the Java bridge of Unity's Android player. This host is no Android,
// so every Java call throws, as Unity's does when the class can't be found.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			throw new NotSupportedException("no Java VM: " + className);
		}

		public T Call<T>(string methodName, params object[] args) { throw new NotSupportedException(methodName); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public T GetStatic<T>(string fieldName) { throw new NotSupportedException(fieldName); }

		public T CallStatic<T>(string methodName, params object[] args) { throw new NotSupportedException(methodName); }
	}
}
