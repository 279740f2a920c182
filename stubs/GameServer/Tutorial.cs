// Stand-in for the game's server: the tutorial step call of the Game calls, and the steps that a store or card call
// completes. The steps go forward only; the last one (99) gives the starter pack of 30 normal cards.
using System.Collections.Generic;

namespace GameServer
{
	public sealed partial class World
	{
		public const int TutorialStepCompleted = -13001, StarterPackStep = 99, StarterPackCards = 30;
	}

	static class Tutorial
	{
		/// <summary>Records a step that another call completes (-1 for none).</summary>
		public static void Pass(Player player, int step)
		{
			if (step > player.tutorialStep) player.tutorialStep = step;
		}

		public static void Register(Server server)
		{
			var world = server.World;

			server.Add("GameTutorialStepComplete", call => {
				var player = call.Player;
				int step = call.Get<short>("Step");
				if (step <= player.tutorialStep) throw new ApiException(World.TutorialStepCompleted, "step already completed");
				player.tutorialStep = step;
				var list = new List<object>();
				if (step == World.StarterPackStep)
					list.Add(world.Grant(player, Item.CardPackNormal, World.StarterPackCards, "tutorialNormalCardPack30"));
				return new { TutorialCompleteList = list };
			});
		}
	}
}
