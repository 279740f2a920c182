/// <summary>
/// 배경 음악 플레이어. BGM 은 씬이 틀며 씬과 함께 들어온다. 그때까지는 멈추거나 다시 틀 소리가 없다.
/// </summary>
public static class BgmPlayer
{
	public static void PauseAll( )
	{
	}

	public static void ResumeAll( )
	{
	}
}
