/*
 * Runs the account controls against Harness.Server the way the screens call them, after the
 * ControlTests constructor has opened the network and loaded the tables. Each test starts a new
 * guest through SignUp or SignUpAndLogin, then drives a control through Run, which steps frames
 * until the control's callback answers. It checks both the control's result and the state kept in
 * Harness.Server.World. Refused also captures the server's error code through a registered
 * exception handler, so a refused call is identified by that code as well as by the control's
 * Except.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.client;
using com.quaretra.project.client.model.type;
using Xunit;

namespace Game.Tests
{
	/// <summary>The player's account through the controls, as the screens call them, on a freshly signed-up guest.</summary>
	public class AccountTests : ControlTests
	{
		[Fact]
		public void GuestSignsUpAndLogsInWithCardsAndBook()
		{
			// A fresh nickname each run, so the sign-up cannot collide with a guest left behind by
			// another test.
			string nickname = Harness.NewNickname();
			Assert.Equal(API_RESULT.Ok, SignUp(nickname));
			// LoginAuto logs in with the account that SignUp just stored on the device, so it has
			// to come after the sign-up.
			Assert.Equal(API_RESULT.Ok, Run(done => LoginControl.LoginAuto((result, list) => done(result))));

			// The server's record is found by the object ID the login put into UserControl, and
			// its fields are then compared with what the controls hold.
			var player = Harness.Server.World.FindPlayer(UserControl.ObjectID);
			Assert.True(LoginControl.IsLogined);
			Assert.Equal(nickname, UserControl.Nickname);
			Assert.Equal(player.freeDiamond, UserControl.FreeDiamond);
			// Both sides are sorted, so only the sets of card object IDs are compared, not the
			// order they arrive in.
			Assert.Equal(player.Cards.Select(c => c.objectID).OrderBy(id => id), InventoryControl.CardMap.Keys.OrderBy(id => id));
			// The login registers the inventory's cards in the book, on the server and in the control.
			Assert.Equal(player.Cards.Select(c => c.cardID).Distinct().Count(), player.CardBook.Count);
			Assert.Equal(player.CardBook.Count, CardBookControl.MyInfo.Count);
		}

		[Fact]
		public void CardBookOfAnUnknownPlayerFails()
		{
			SignUpAndLogin();
			// The -1 is meant to name no player: the control reports Except, while the server's
			// code, read by Refused, is UserNotFound.
			Assert.Equal((API_RESULT.Except, GameServer.World.UserNotFound), Refused(done => CardBookControl.GetList(false, -1, (result, info) => done(result))));
		}

		[Fact]
		public void NicknameTheServerRejectsFailsTheSignUp()
		{
			Assert.Equal(API_RESULT.BadNickname, SignUp("a nickname far too long"));
			string taken = Harness.NewNickname();
			Assert.Equal(API_RESULT.Ok, SignUp(taken));
			// SignUp clears the device's account first, so this is a second guest asking for a
			// nickname that is already taken.
			Assert.Equal(API_RESULT.Duplicated, SignUp(taken));
		}

		[Fact]
		public void GuestLeavesTheGameOnlyWithItsOwnToken()
		{
			var player = SignUpAndLogin();

			Assert.Equal(API_RESULT.AuthFailed, Run(done => UserControl.Leave(false, "not the token", done)));
			// A refused leave keeps the user open; only the right access token closes it and
			// removes the player from the server.
			Assert.True(UserControl.IsOpened);

			Assert.Equal(API_RESULT.Ok, Run(done => UserControl.Leave(false, LoginControl.LoginAccessToken, done)));
			Assert.False(UserControl.IsOpened);
			Assert.False(LoginControl.IsAccountExists);
			Assert.Null(Harness.Server.World.FindPlayer(player.objectID));
		}

		[Fact]
		public void DailyAttendanceIsTakenOnce()
		{
			SignUpAndLogin();
			Assert.Equal(API_RESULT.Ok, Run(done => AttendanceSystemControl.CheckAttendance((result, l) => done(result))));
			// A second check on the same day is refused with AlreadyTakeReward, not paid again.
			Assert.Equal(API_RESULT.AlreadyTakeReward, Run(done => AttendanceSystemControl.CheckAttendance((result, l) => done(result))));
		}

		[Fact]
		public void MessageAttachmentIsTakenOnceAndTheMessageDeleted()
		{
			SignUpAndLogin();
			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.GetMessageList(true, done)));
			// Single also asserts that the new guest's box holds exactly one message carrying free
			// diamonds.
			var diamondMessage = MessageControl.Map.Values.Single(m => m.ProvideItem == ItemCategory.FREE_DIAMOND);

			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.TakeAttachment(false, diamondMessage.ObjectID, (result, list) => done(result))));
			// Taken once only: the message keeps no attachment.
			Assert.Equal((API_RESULT.Except, GameServer.World.NoAttachment), Refused(done => MessageControl.TakeAttachment(false, diamondMessage.ObjectID, (result, list) => done(result))));

			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.Delete(diamondMessage.ObjectID, done)));
			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.GetMessageList(true, done)));
			Assert.Null(MessageControl.Find(diamondMessage.ObjectID));
			// Exactly one message remains in the display list once the diamond message is deleted.
			Assert.Equal(1, MessageControl.DisplayList.Count);
		}

		[Fact]
		public void TutorialStepIsRecordedOnce()
		{
			SignUpAndLogin();
			Assert.Equal(API_RESULT.Ok, Run(done => TutorialControl.TutorialStepComplete(TutorialStep.TUTORIAL_NORMAL_CARD_PACK30, (result, l) => done(result))));
			// Completing the same step again answers AlreadyCompleted.
			Assert.Equal(API_RESULT.AlreadyCompleted, Run(done => TutorialControl.TutorialStepComplete(TutorialStep.TUTORIAL_NORMAL_CARD_PACK30, (result, l) => done(result))));
		}
	}
}
