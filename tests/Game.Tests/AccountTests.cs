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
			string nickname = Harness.NewNickname();
			Assert.Equal(API_RESULT.Ok, SignUp(nickname));
			Assert.Equal(API_RESULT.Ok, Run(done => LoginControl.LoginAuto((result, list) => done(result))));

			var player = Harness.Server.World.FindPlayer(UserControl.ObjectID);
			Assert.True(LoginControl.IsLogined);
			Assert.Equal(nickname, UserControl.Nickname);
			Assert.Equal(player.freeDiamond, UserControl.FreeDiamond);
			Assert.Equal(player.Cards.Select(c => c.objectID).OrderBy(id => id), InventoryControl.CardMap.Keys.OrderBy(id => id));
			// The login registers the inventory's cards in the book, on the server and in the control.
			Assert.Equal(player.Cards.Select(c => c.cardID).Distinct().Count(), player.CardBook.Count);
			Assert.Equal(player.CardBook.Count, CardBookControl.MyInfo.Count);
		}

		[Fact]
		public void CardBookOfAnUnknownPlayerFails()
		{
			SignUpAndLogin();
			Assert.Equal((API_RESULT.Except, GameServer.World.UserNotFound), Refused(done => CardBookControl.GetList(false, -1, (result, info) => done(result))));
		}

		[Fact]
		public void NicknameTheServerRejectsFailsTheSignUp()
		{
			Assert.Equal(API_RESULT.BadNickname, SignUp("a nickname far too long"));
			string taken = Harness.NewNickname();
			Assert.Equal(API_RESULT.Ok, SignUp(taken));
			Assert.Equal(API_RESULT.Duplicated, SignUp(taken));
		}

		[Fact]
		public void NicknameLanguageAndProfileImageChange()
		{
			var player = SignUpAndLogin();
			string first = Harness.NewNickname(), second = Harness.NewNickname();
			int diamonds = UserControl.Diamond;

			// The first rename uses the free ticket, the next one costs diamonds.
			Assert.Equal(API_RESULT.Ok, Run(done => UserControl.ChangeNickname(first, done)));
			Assert.Equal(diamonds, UserControl.Diamond);
			Assert.Equal(API_RESULT.Ok, Run(done => UserControl.ChangeNickname(second, done)));
			Assert.Equal(diamonds - UserControl.NicknameChangeDiamondCost, UserControl.Diamond);
			Assert.Equal(API_RESULT.Ok, Run(done => UserControl.ChangeLanguage((short)Language.jaJP, done)));
			Assert.Equal(API_RESULT.Ok, Run(done => UserControl.ChangeProfileImage(ArtistControl.Find(2), done)));

			Assert.Equal(second, UserControl.Nickname);
			Assert.Equal(Language.jaJP, UserControl.Language);
			Assert.Equal((short)Language.jaJP, LocaleControl.LanguageCode);
			Assert.Equal(2, UserControl.ProfileArtistCode);
			Assert.Equal((second, (int)Language.jaJP, (short?)2), (player.nickname, player.language, player.profileImage));
			Assert.Equal((0, UserControl.Diamond), (player.nicknameChanger, player.diamond + player.freeDiamond));
		}

		[Fact]
		public void GuestLeavesTheGameOnlyWithItsOwnToken()
		{
			var player = SignUpAndLogin();

			Assert.Equal(API_RESULT.AuthFailed, Run(done => UserControl.Leave(false, "not the token", done)));
			Assert.True(UserControl.IsOpened);

			Assert.Equal(API_RESULT.Ok, Run(done => UserControl.Leave(false, LoginControl.LoginAccessToken, done)));
			Assert.False(UserControl.IsOpened);
			Assert.False(LoginControl.IsAccountExists);
			Assert.Null(Harness.Server.World.FindPlayer(player.objectID));
		}

		/// <summary>The player's balance of what a reward icon stands for (201 diamonds, 202 rhythm points, 203 headphones).</summary>
		static int Balance(short? icon)
		{
			return icon == 201 ? UserControl.Diamond : icon == 202 ? UserControl.RhythmPoint : UserControl.Headphone;
		}

		[Fact]
		public void DailyAttendanceGrantsTheDaysRewardOnce()
		{
			var player = SignUpAndLogin();
			Assert.Equal(API_RESULT.Ok, Run(done => AttendanceSystemControl.GetAttendanceInfo(done)));
			Assert.False(AttendanceSystemControl.IsTakeReward);
			// Today's rows, as the attendance screen takes them when it opens.
			AttendanceControl.Update();
			var reward = AttendanceControl.Find((short)TimeControl.CurrentTime.Day).Item[0];
			int before = Balance(reward.Icon);

			var list = Wait<List<ProvideControl.Data>>(done => AttendanceSystemControl.CheckAttendance((result, l) => done(l ?? new List<ProvideControl.Data>()), "attendanceReward"));

			Assert.Equal(reward.Quantity, list.Single().Quantity);
			Assert.Equal(before + reward.Quantity, Balance(reward.Icon));
			Assert.Equal(UserControl.Diamond, player.diamond + player.freeDiamond);
			Assert.Equal(API_RESULT.Ok, Run(done => AttendanceSystemControl.GetAttendanceInfo(done)));
			Assert.True(AttendanceSystemControl.IsTakeReward);
			Assert.Equal(API_RESULT.AlreadyTakeReward, Run(done => AttendanceSystemControl.CheckAttendance((result, l) => done(result))));
		}

		[Fact]
		public void MessagesLoadAndTheirAttachmentsReachThePlayer()
		{
			var player = SignUpAndLogin();
			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.GetMessageList(true, done)));
			var diamondMessage = MessageControl.Map.Values.Single(m => m.ProvideItem == ItemCategory.FREE_DIAMOND);
			int diamonds = UserControl.Diamond, cards = InventoryControl.CardMap.Count;

			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.TakeAttachment(false, diamondMessage.ObjectID, (result, list) => done(result))));
			Assert.Equal(diamonds + diamondMessage.Quantity, UserControl.Diamond);
			// Taken once only: the message keeps no attachment.
			Assert.Equal((API_RESULT.Except, GameServer.World.NoAttachment), Refused(done => MessageControl.TakeAttachment(false, diamondMessage.ObjectID, (result, list) => done(result))));

			// The rest: the welcome card pack, whose card goes to the inventory and the book.
			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.TakeAttachmentAll((result, list) => done(result))));
			Assert.Equal(cards + 1, InventoryControl.CardMap.Count);
			Assert.Equal(player.Cards.Count, InventoryControl.CardMap.Count);

			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.Delete(diamondMessage.ObjectID, done)));
			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.GetMessageList(true, done)));
			Assert.Null(MessageControl.Find(diamondMessage.ObjectID));
			Assert.Equal(1, MessageControl.DisplayList.Count);
			Assert.False(MessageControl.HasReceipt());
		}

		[Fact]
		public void TutorialStepIsRecordedOnceWithItsReward()
		{
			var player = SignUpAndLogin();
			int cards = InventoryControl.CardMap.Count;
			Assert.False(TutorialControl.IsCompleted);

			var list = Wait<List<ProvideControl.Data>>(done => TutorialControl.TutorialStepComplete(TutorialStep.TUTORIAL_NORMAL_CARD_PACK30, (result, l) => done(l)));

			Assert.Equal(30, list.Single().Cards.Count);
			Assert.True(TutorialControl.IsCompleted);
			Assert.Equal((int)TutorialStep.TUTORIAL_NORMAL_CARD_PACK30, player.tutorialStep);
			Assert.Equal(cards + 30, InventoryControl.CardMap.Count);
			Assert.Equal(API_RESULT.AlreadyCompleted, Run(done => TutorialControl.TutorialStepComplete(TutorialStep.TUTORIAL_NORMAL_CARD_PACK30, (result, l) => done(result))));
		}
	}
}
