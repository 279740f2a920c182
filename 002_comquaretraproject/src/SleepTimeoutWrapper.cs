using UnityEngine;

/// <summary>
/// 화면 꺼짐 설정. 인트로와 인게임은 화면이 꺼지지 않게 하고, 그 밖의 화면은 기기 설정을 따른다.
/// </summary>
public static class SleepTimeoutWrapper
{
	public static void SetNeverSleep()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public static void SetSystemSetting()
	{
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	/// <summary>
	/// 꺼지지 않게 해 둔 채로 들어왔으면 기기 설정으로 돌린다. 한 프레임에 한 번.
	/// </summary>
	public static void UpdateSystemSetting()
	{
		if (SleepTimeout.SystemSetting != Screen.sleepTimeout)
		{
			SetSystemSetting();
		}
	}
}
