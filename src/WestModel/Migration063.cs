/*
 * Marks PVP as introduced once PVE is complete, resets replays, and gives a Basic deck to a
 * recruit left without cards.
 */
namespace WestModel
{
	public class Migration063 : DrillModelMigration
	{
        public Migration063()
        {
            Version = "0.6.3";
        }

		public override bool Migrate(PlayerModel player, DrillModelManager manager)
		{
			// Acknowledge presented
			if (player.Tutorial.PVECompleted)
				player.Tutorial.PVPIntroduced = true;

			// Reset replays
			player.ResetReplays();

			// Fix empty decks
			FixEmptyDeck(player, manager);

			return base.Migrate(player, manager);
		}

		/// <summary>
		/// Acts only with a saloon of level 5 or more, outside the premium tutorial, when the
		/// recruit has no cards. SetPlayer comes first so ChangeDeck runs on a recruit tied to this
		/// player.
		/// </summary>
		protected void FixEmptyDeck(PlayerModel player, DrillModelManager manager)
		{
			var saloon = player.Town.GetBuilding(BuildingType.Saloon);

			if (saloon == null || saloon.Level < 5)
				return;

			var recruit = player.Recruit;

			if (!player.Tutorial.InPremium && recruit.Cards.Count == 0)
			{
				manager.Debug.LogWarning("Fixing empty deck for player " + player.Name + " " + player.HashedId);
				recruit.SetPlayer(player);
				recruit.ChangeDeck(DeckName.Basic, false);
			}
		}
	}
}
