namespace WestModel
{
	/// <summary>
	/// Card ranks as the numbers in card ids ("Gunslinger_1"); CardData.GetId takes them as int.
	/// </summary>
	public static class CardRank
	{
		public const int Rank1 = 1;
		public const int Common = 1;
		public const int Rugged = 2;
		public const int Veteran = 3;
		public const int Notorious = 4;
		public const int Legendary = 5;
	}
}
