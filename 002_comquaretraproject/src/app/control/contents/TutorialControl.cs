using System;
using System.Collections.Generic;
using com.quaretra.project.app.control.based;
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
					if (null != callback) callback(API_RESULT.Ok, provideList);
				}
				else if (null != callback)
				{
					callback((-13001 == handle.code) ? API_RESULT.AlreadyCompleted : API_RESULT.Except, null);
				}
			}, (short)step);
		}
	}
}
