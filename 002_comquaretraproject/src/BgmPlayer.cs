using System.Collections.Generic;

/// <summary>
/// 배경 음악 플레이어. 재생 중인 BGM 은 MiniAudioCS 로 열린 소리이고, 한꺼번에 멈추고 다시 튼다.
/// </summary>
public static class BgmPlayer
{
	static readonly List<MiniAudioCS> audios = new List<MiniAudioCS>();

	public static void PauseAll( )
	{
		for ( int i = 0; i < audios.Count; ++i )
		{
			MiniAudioCS.Pause( audios[i].Handle );
		}
	}

	public static void ResumeAll( )
	{
		for ( int i = 0; i < audios.Count; ++i )
		{
			MiniAudioCS.Resume( audios[i].Handle );
		}
	}
}
