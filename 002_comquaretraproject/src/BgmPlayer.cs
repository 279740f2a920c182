using System.Collections.Generic;

/// <summary>
/// 배경 음악 플레이어. BGM 은 MiniAudioCS 로 연 소리이고, 트는 차례대로 목록에 있다. 이름은 Create 에 준 폴더 URL 아래의
/// 파일 이름이거나 통째의 URL("file://...")이다. 끝난 BGM 은 Update 에서 목록을 떠나며, isAutoClose 이면 그때 닫힌다.
/// </summary>
public static class BgmPlayer
{
	class Bgm
	{
		public string name;
		public MiniAudioCS audio;
		public bool isAutoClose;
	}

	static string baseUrl;
	static readonly List<Bgm> bgms = new List<Bgm>();

	public static void Create( string url )
	{
		Destroy( );
		baseUrl = url;
	}

	public static void Destroy( )
	{
		StopAll( );
		baseUrl = null;
	}

	/// <summary>
	/// 그 이름의 BGM 이 이미 울리고 있으면 isForceAndStore 가 아닌 한 그것을 그 음량으로 돌려준다.
	/// isForceAndStore 이면 울리고 있어도 새로 틀어 목록에 더한다. 다른 BGM 은 그대로 둔다.
	/// </summary>
	public static MiniAudioCS Play( string name, bool loop, float volume, bool isAutoClose, bool isForceAndStore )
	{
		Update( );
		int index = FindIndex( name );
		if ( -1 != index && !isForceAndStore )
		{
			MiniAudioCS playing = bgms[index].audio;
			MiniAudioCS.SetVolume( playing.Handle, volume );
			return playing;
		}

		Bgm bgm = new Bgm( );
		bgm.name = name;
		bgm.audio = MiniAudioCS.OpenOneshot( name.Contains( "://" ) ? name : baseUrl + name, true );
		bgm.isAutoClose = isAutoClose;
		bgm.audio.Play( volume, 0.5f, 0f, loop );
		bgms.Add( bgm );
		return bgm.audio;
	}

	/// <summary>
	/// 그 BGM 만 울리게 한다: 다른 이름의 BGM 은 멈춘다.
	/// </summary>
	public static MiniAudioCS PlaySingle( string name, bool loop, float volume = 1f, bool isAutoClose = true, bool isForceAndStore = false )
	{
		for ( int i = bgms.Count - 1; 0 <= i; --i )
		{
			if ( bgms[i].name != name )
			{
				StopAt( i );
			}
		}
		return Play( name, loop, volume, isAutoClose, isForceAndStore );
	}

	/// <summary>
	/// 그 이름의 BGM 을 모두 멈춘다. 하나라도 있었으면 true.
	/// </summary>
	public static bool Stop( string name )
	{
		bool found = false;
		for ( int i = bgms.Count - 1; 0 <= i; --i )
		{
			if ( bgms[i].name == name )
			{
				StopAt( i );
				found = true;
			}
		}
		return found;
	}

	public static void StopAll( )
	{
		for ( int i = bgms.Count - 1; 0 <= i; --i )
		{
			StopAt( i );
		}
	}

	static void StopAt( int index )
	{
		Bgm bgm = bgms[index];
		bgms.RemoveAt( index );
		if ( IsValid( bgm.audio ) )
		{
			MiniAudioCS.Stop( bgm.audio.Handle );
		}
		if ( bgm.isAutoClose )
		{
			bgm.audio.Close( );
		}
	}

	/// <summary>
	/// 끝났거나 닫힌 BGM 을 목록에서 뺀다.
	/// </summary>
	public static void Update( )
	{
		for ( int i = bgms.Count - 1; 0 <= i; --i )
		{
			if ( !IsValid( bgms[i].audio ) )
			{
				StopAt( i );
			}
		}
	}

	/// <summary>
	/// 핸들은 끝난 소리의 것을 다른 소리가 다시 쓰므로, 그 소리의 키가 아직 그 핸들에 있을 때만 핸들로 다룬다.
	/// </summary>
	static bool IsValid( MiniAudioCS audio )
	{
		return 0 == MiniAudioCS.mina_is_valid( audio.Handle, audio.UniqueKey );
	}

	public static void PauseAll( )
	{
		for ( int i = 0; i < bgms.Count; ++i )
		{
			if ( IsValid( bgms[i].audio ) )
			{
				MiniAudioCS.Pause( bgms[i].audio.Handle );
			}
		}
	}

	public static void ResumeAll( )
	{
		for ( int i = 0; i < bgms.Count; ++i )
		{
			if ( IsValid( bgms[i].audio ) )
			{
				MiniAudioCS.Resume( bgms[i].audio.Handle );
			}
		}
	}

	public static int Count
	{
		get { return bgms.Count; }
	}

	public static MiniAudioCS GetAt( int index )
	{
		return bgms[index].audio;
	}

	/// <summary>
	/// 그 이름의 첫 BGM 의 자리, 없으면 -1.
	/// </summary>
	public static int FindIndex( string name )
	{
		return bgms.FindIndex( bgm => bgm.name == name );
	}
}
