using System;
using System.IO;

/// <summary>
/// 파일 경로를 플러그인이 읽는 file:// URL 로 만든다. 이미 URL("file://", "jar:file://" 등)이면 그대로 둔다.
/// </summary>
public static class MakeFileUrl
{
	public static string Rebuild( string path )
	{
		if ( path.Contains( "://" ) )
		{
			return path;
		}
		return new Uri( Path.GetFullPath( path ) ).AbsoluteUri;
	}
}
