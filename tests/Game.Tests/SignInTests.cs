using System;
using com.quaretra.project.client;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;
using Xunit;

namespace Game.Tests
{
	public class SignInTests
	{
		[Fact]
		public void NewPlayerSignsIn()
		{
			var server = Harness.Server;
			string nickname = Harness.NewNickname();
			Authentication auth = null;
			Account.createAuthentication((h, a) => auth = a);
			Harness.RunUntil(() => auth != null);

			bool created = false;
			Account.createAccount(h => created = true, auth.provider, auth.userID, auth.localPassword, nickname, 0, Channel.UNITY3D);
			Harness.RunUntil(() => created);

			Player player = null;
			Account.login((h, p, authObjectID) => player = p, auth.provider, auth.userID, auth.localPassword, Channel.UNITY3D, false);
			Harness.RunUntil(() => player != null);

			Assert.Equal(nickname, player.nickname);
			Assert.Equal(player.objectID, Client.userObjectID);
			Assert.Equal(server.World.FindPlayer(player.objectID).AccessToken, Client.accessToken);
		}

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
				Client.unregistExceptionHandler(handler);
			}
		}
	}
}
