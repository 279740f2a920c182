/*
 * Logs in an account the server doesn't know and checks that the login callback never runs, while
 * a registered exception handler receives a FailedAPI status with the server's not-found code.
 */
using System;
using com.quaretra.project.client;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.type;
using Xunit;

namespace Game.Tests
{
	public class SignInTests
	{
		[Fact]
		public void LoginOfUnknownAccountReachesExceptionHandlers()
		{
			Harness.Server.ToString();
			Client.NetworkHandler failed = null;
			Action<Client.NetworkHandler> handler = h => failed = h;
			Client.registExceptionHandler(handler);
			try
			{
				bool called = false;
				Account.login((h, p, id) => called = true, AuthProvider.TEMP, "nobody", "secret", Channel.UNITY3D, false);
				Harness.RunUntil(() => failed != null);

				Assert.False(called);
				Assert.Equal(Client.NetworkHandler.STATUS.FailedAPI, failed.status);
				Assert.Equal(GameServer.World.AuthNotFound, failed.code);
			}
			finally
			{
				// Unregistering in finally keeps this handler from catching other tests' failures,
				// even when an assertion throws.
				Client.unregistExceptionHandler(handler);
			}
		}
	}
}
