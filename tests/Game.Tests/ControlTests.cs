using System;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.client;
using com.quaretra.project.client.model.type;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Tests that run the controls as the screens call them: the stand-in server and the data load, with
	/// NetworkControl handing failed calls back to their callers.
	/// </summary>
	public abstract class ControlTests : IDisposable
	{
		protected ControlTests()
		{
			Harness.WaitOutDayEnd();
			Harness.Server.ToString();
			NetworkControl.Open();
			Harness.RunUntil(() => NetworkControl.IsDone);
			if (AssetControl.State != AssetControl.STATE.Done)
			{
				AssetControl.Open(false);
				Harness.RunUntil(() => AssetControl.State == AssetControl.STATE.Done);
			}
		}

		public void Dispose()
		{
			NetworkControl.Close();
		}

		/// <summary>Runs frames until the call answers, and returns its answer.</summary>
		protected static T Wait<T>(Action<Action<T>> call)
		{
			bool done = false;
			T result = default(T);
			call(r => { result = r; done = true; });
			Harness.RunUntil(() => done);
			return result;
		}

		protected static API_RESULT Run(Action<Action<API_RESULT>> call) { return Wait(call); }

		/// <summary>Runs a call that the server refuses: the control's result and the server's code.</summary>
		protected static (API_RESULT, int) Refused(Action<Action<API_RESULT>> call)
		{
			int code = 0;
			Action<Client.NetworkHandler> refusal = handle => code = handle.code;
			Client.registExceptionHandler(refusal);
			try { return (Run(call), code); }
			finally { Client.unregistExceptionHandler(refusal); }
		}

		/// <summary>A new guest on this device: its sign-up.</summary>
		protected static API_RESULT SignUp(string nickname)
		{
			LoginControl.ClearAccount();
			return Run(done => LoginControl.SignUp(0, nickname, (short)Language.enUS, done));
		}

		protected static GameServer.Player SignUpAndLogin()
		{
			Assert.Equal(API_RESULT.Ok, SignUp(Harness.NewNickname()));
			Assert.Equal(API_RESULT.Ok, Run(done => LoginControl.LoginAuto((result, list) => done(result))));
			return Harness.Server.World.FindPlayer(UserControl.ObjectID);
		}
	}
}
