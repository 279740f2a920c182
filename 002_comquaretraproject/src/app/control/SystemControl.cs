/*
 * Brings the app's subsystems up and down in a fixed order and drives their per-frame and pause
 * handling. Open first calls Close, then starts crash reporting, the native framework (ciphers,
 * audio, sequencer, file cache, analytics), versioning, debug, locale, views, network and SSP, and
 * finally scenes, whose change listener re-checks network time sync. Close tears them down roughly
 * in reverse and does nothing unless IsOpened is set. Update runs each subsystem's per-frame step,
 * while AppSuspend and AppResume share IsPaused and the suspend timestamp that CheckRestart reads.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using com.quaretra.project.client;
using com.quaretra.project.client.command;
using com.quaretra.project.app.view;
using com.quaretra.project.app.control.contents;

using Ext.Unity3D;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.control
{
	public static class SystemControl
	{
		private const string CLASSNAME = "SystemControl";
		
		/**/
		public static bool IsOpened { get; private set; }
		public static void Open( )
		{
			// Close runs first so a repeated Open tears down the previous state instead of opening
			// every subsystem a second time.
			Close( );
			IsOpened = true;
			
			HockeyAppControl.Open( );
			OpenFramework( );
			VersionControl.Open( );
			// VersionControl must already be open here, because its built-in version is copied
			// into the file cache location on this line.
			WWWFile.Location.BuiltInVersion = VersionControl.VersionBuiltIn;
			DebugControl.Open( );
			LocaleControl.Open( );
			ViewControl.Open( );
			NetworkControl.Open( );
			SSP.Open( );
			
			SceneControl.Open( );
			SceneControl.ChangingListener = delegate()
			{
                NetworkControl.CheckTimeSync();
			};
		}
		
		public static void Close( )
		{
			if ( IsOpened )
			{
				IsOpened = false;
		
				// An opened AssetControl gets its full Close; otherwise only its asset storages
				// are closed.
				if ( AssetControl.IsOpened )
				{
					AssetControl.Close( );
				}
				else
				{
					AssetControl.CloseAssetStorages( );
				}
				SceneControl.Close( );
				SSP.Close( );
				NetworkControl.Close( );
				ViewControl.Close( );
				LocaleControl.Close( );
				CloseFramework( );
				HockeyAppControl.Close( );
				DebugControl.Close( );
			}
		}
		
		public static void Start( SceneControl.SCENE_TYPE sceneType )
		{
			SceneControl.OpenScene( sceneType, null, null );
		}
		
		//////////////////////////////////////////////////////////////////////////
		// framework
		//////////////////////
		private static void OpenFramework( )
		{
			SSNative.Setup( );
			com.quaretra.project.client.Cipher.open( );
			com.quaretra.project.client.CipherSimple.open( );
			VELRANEX.Cipher.VELRANEXCipher.initialize( );
			pthread_win.Setup( );
			
			MiniAudioCS.StartUp(
				Debug.Log,
				Debug.LogWarning,
				Debug.LogWarning
			);
			BgmPlayer.Create( MakeFileUrl.Rebuild( AssetControl.PATH_BUILTIN_BGM ) );
			SoundFx.Create( MakeFileUrl.Rebuild( AssetControl.PATH_BUILTIN_SOUNDFX ) );
			// A negative seq_open result is only logged as an error, and the framework setup still
			// continues.
			int seq_result = SEQ.seq.seq_open( 2, 2, 2 );
			if ( 0 > seq_result )
			{
				Debug.LogError( string.Format( "seq.seq_open = {0}", seq_result ) );
			}
			SEQ.SeqContext.OpenJni( "com.unity3d.player.UnityPlayer" );
			
			WWWFile.Capacity = 1024;
			// 67108864 bytes is 64 MiB.
			WWWFile.MemoryCapacity = 67108864;
			
			TapjoyControl.SetAppDataVersion(VersionControl.VersionString.ToString());			

            TapjoyControl.SetUserCohortVariable(1, "Android");
		}
		
		private static void CloseFramework( )
		{
			WWWFile.Terminate( );
			BackgroundVideo.Close( );
			SEQ.SeqContext.CloseJni( );
			SEQ.seq.seq_close( );
			SoundFx.Destroy( );
			BgmPlayer.Destroy( );
			MiniAudioCS.StopAll( );
			MiniAudioCS.CleanUp( );
			com.quaretra.project.client.Cipher.close( );
			com.quaretra.project.client.CipherSimple.close( );
			Resources.UnloadUnusedAssets( );
			System.GC.Collect( );
		}
		
		/**/
		public static void Update( )
		{
			// Network and time updates run even while closed; everything after them needs
			// IsOpened.
			NetworkControl.Update( );
			TimeControl.Update( );
			if ( IsOpened )
			{
				// MiniAudioCS.Update()가 예외가 발생하면 아래 SceneControl.Update()도 호출되지 않아 전체 프리징될 수 있으므로,
				// 예외 처리를 해 둔다.
				try
				{
					MiniAudioCS.Update( Time.deltaTime );
					// In the Ingame scene only audio and the scene itself update; video texture,
					// file cache, BGM and headphone checks are skipped there.
					if ( SceneControl.SCENE_TYPE.Ingame != SceneControl.SceneId )
					{
						// intro 씬의 로고 재생 때문에 비디오 텍스처 업데이트하는 구조.
						// 그러나 indgame 씬의 SoundFx 에서 BobDlgPlayer.Play() 할 때도 DoStop() 이 호출되면서 게임 플레이가 망가지는 문제가 발생!
						Vdt.VideoTexture.Update( Time.deltaTime );
						WWWFile.Update( );

						BgmPlayer.Update( );
						
						UserControl.UpdateHeadphone( );
					}
					SceneControl.Update( );
				}
				catch ( Exception exception )
				{
					// The exception is only logged, so the Escape check below still runs in the
					// same frame.
					Debug.LogWarning( exception );
				}

				if ( Input.GetKeyDown( KeyCode.Escape ) )
				{
					SceneControl.Back( );
				}
			}
		}
		
		/**/
		public static bool IsPaused { get; private set; }
		public static void AppSuspend( )
		{
			// Repeated suspends are ignored, so the restart timer keeps the time of the first
			// suspend.
			if ( IsPaused == false )
			{
				IsPaused = true;
				
				// 리스타트 타이머 등록.
				RestartTimer = DateTime.UtcNow;
				
				BgmPlayer.PauseAll( );
				
				SceneControl.AppSuspend( );
			}
		}
		
		public static void AppResume( )
		{
			if ( IsPaused == true )
			{
				IsPaused = false;
				
				MiniAudioCS.mina_restore( );
				BgmPlayer.ResumeAll( );
				
				// When CheckRestart triggers a reset, or CheckTimeSync returns true,
				// SceneControl.AppResume is skipped.
				if ( CheckRestart( ) == true )
				{
					return;
				}
				
				if ( NetworkControl.CheckTimeSync() == true )
				{
					return;
				}
				
				SceneControl.AppResume( );
			}
		}		
		
		public static float RestartDelay = 1200.0f; //seconds. 20 minute.
		private static DateTime RestartTimer = DateTime.UtcNow;
        private static bool CheckRestart( )
        {
			// Outside Ingame and IngameLoading, a suspend at 10:00 UTC and resume at 10:25 gives
			// 1500 seconds, above RestartDelay of 1200, so Reset runs; Abs also counts a clock
			// moved back more than 20 minutes.
			if ( SceneControl.SCENE_TYPE.Ingame != SceneControl.SceneId && SceneControl.SCENE_TYPE.IngameLoading != SceneControl.SceneId )
			{
				TimeSpan elapsedTimeOfSuspended = DateTime.UtcNow - RestartTimer;
				float elapsedTimeSecondTotal = (float)elapsedTimeOfSuspended.TotalSeconds;
				float elapsedTimeSecondTotalAbs = Mathf.Abs( elapsedTimeSecondTotal );
				
				if ( RestartDelay < elapsedTimeSecondTotalAbs )
				{
					Reset( );
					return true;
				}
			}
			
			return false;
		}
		
		public static void Quit( )
		{
			UnityExtension.Quit( );
		}
		
		public static void Reset( )
		{
			Restart.Open( );
		}
	}
}
