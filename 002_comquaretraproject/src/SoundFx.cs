using System.Collections.Generic;

/// <summary>
/// 효과음 플레이어. Create 에 준 폴더 URL 아래의 소리 파일을 이름으로 튼다. 한 번 연 소리는 Destroy 까지 열어 두고 다시 튼다.
/// </summary>
public static class SoundFx
{
	static string baseUrl;
	static readonly Dictionary<string, MiniAudioCS> sounds = new Dictionary<string, MiniAudioCS>();

	public static void Create( string url )
	{
		Destroy( );
		baseUrl = url;
	}

	public static void Destroy( )
	{
		foreach ( var sound in sounds.Values )
		{
			sound.Close( );
		}
		sounds.Clear( );
		baseUrl = null;
	}

	/// <summary>
	/// 이름이 없거나 Create 전이면 아무것도 틀지 않는다.
	/// </summary>
	public static void Play( string name, float volume = 1f )
	{
		if ( string.IsNullOrEmpty( name ) || null == baseUrl )
		{
			return;
		}
		MiniAudioCS sound;
		if ( !sounds.TryGetValue( name, out sound ) )
		{
			sound = MiniAudioCS.OpenOneshot( baseUrl + name, false );
			sounds.Add( name, sound );
		}
		sound.Play( volume );
	}

	/// <summary>
	/// 부르는 쪽이 바로 틀 수 있도록 따로 연 소리. 닫는 것(Close)도 부르는 쪽이 한다.
	/// </summary>
	public static MiniAudioCS Optimize( string name )
	{
		return MiniAudioCS.OpenOneshot( baseUrl + name, false );
	}
}
