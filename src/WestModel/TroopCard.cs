using System;
using Newtonsoft.Json;

namespace WestModel
{
	/// <summary>
	/// One troop card the player owns. Only CardId is saved of the card itself; CardData is looked
	/// up again from the economy data after loading.
	/// </summary>
	public class TroopCard : IComparable<TroopCard>
	{
		public string CardId { get; set; }

		[JsonIgnore]
		public CardData CardData { get; set; }

		/// <summary>
		/// CampId 0 means no camp.
		/// </summary>
		public int CampId { get; set; }

		public CardSource CardSource { get; set; }

		public long CreateTime { get; set; }

		public bool Used { get; set; }

		public bool Reserved { get; set; }

		public bool Injured { get; set; }

		/// <summary>
		/// Healing time left in ms, of PartyDuration.
		/// </summary>
		public long PartyTime { get; set; }

		public long PartyDuration { get; set; }

		/// <summary>
		/// The character shown in the healing queue, if any.
		/// </summary>
		[JsonIgnore]
		public CharacterModel QueueCharacter { get; set; }

		/// <summary>
		/// Slot in the deploy formation, set by the client while the card is being deployed.
		/// </summary>
		[JsonIgnore]
		public int FormationPosition { get; set; }

		public TroopCard()
		{
		}

		public TroopCard(CardData cardData)
		{
			CardData = cardData;
			CardId = cardData.Id;
		}

		/// <summary>
		/// Healing order: least healing time left first.
		/// </summary>
		public int CompareTo(TroopCard other)
		{
			return PartyTime.CompareTo(other.PartyTime);
		}
	}
}
