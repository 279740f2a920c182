using System;
using System.Collections.Generic;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.view.scene;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.control.contents
{
	/// <summary>
	/// 튜토리얼 진행. 단계는 계정(UserControl)의 것이고, 계정이 열려 있을 때(UserControl.Open 이 연다) 단계를 완료할 수 있다.
	/// </summary>
	public static class TutorialControl
	{
		public static bool IsOpened { get; private set; }

		public static void Open()
		{
			Close();
			IsOpened = true;
		}

		public static void Close()
		{
			IsOpened = false;
		}

		/// <summary>
		/// 지금까지 마친 단계. 계정이 닫혀 있으면 NONE.
		/// </summary>
		public static TutorialStep Step
		{
			get { return UserControl.TutorialStepValue; }
			set { UserControl.TutorialStepValue = value; }
		}

		public static bool IsCompleted { get { return TutorialStep.TUTORIAL_NORMAL_CARD_PACK30 == Step; } }

		/// <summary>
		/// 프로필 설정 단계(또는 그 뒤의 단계)를 마쳤는지.
		/// </summary>
		public static bool IsProfileSettingCompleted { get { return TutorialStep.PROFILE_SETTING <= Step; } }

		/// <summary>
		/// 튜토리얼 플레이(IngameView.IsTutorialPlay)이고 오토싱크를 아직 하지 않았으면, 오토싱크 플레이로 로딩 씬을 열고 true.
		/// 그 밖에는 false: 튜토리얼은 로비에서(TutorialAssist) 진행한다.
		/// </summary>
		public static bool PlayTutorialAutoSync()
		{
			if (!IsOpened || !IngameView.IsTutorialPlay || TutorialStep.NONE != Step)
				return false;

			GameControl.PlayMode = GameControl.PLAYMODE_TYPE.AutoSync;
			SceneControl.OpenScene(SceneControl.SCENE_TYPE.IngameLoading);
			return true;
		}

		/// <summary>
		/// 단계를 마쳤다고 서버에 알리고, 그 단계의 보상을 받는다. 이미 마친 단계면 AlreadyCompleted.
		/// </summary>
		public static void TutorialStepComplete(TutorialStep step, Action<API_RESULT, List<ProvideControl.Data>> callback)
		{
			if (!IsOpened)
			{
				if (null != callback) callback(API_RESULT.NotLogin, null);
				return;
			}

			Game.tutorialStepComplete((handle, list) => {
				if (handle.isSucceed)
				{
					Step = step;
					var provideList = ProvideControl.CreateList(list);
					// 받은 카드는 받을 때 카드북에 등록한다
					CardBookControl.RegistWithProvideList(provideList, result => {
						if (null != callback) callback(API_RESULT.Ok, provideList);
					});
				}
				else if (null != callback)
				{
					callback((-13001 == handle.code) ? API_RESULT.AlreadyCompleted : API_RESULT.Except, null);
				}
			}, (short)step);
		}
	}
}
