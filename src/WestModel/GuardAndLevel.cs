namespace WestModel
{
	/// <summary>
	/// A guard that Migration064 took off its building, kept so the player can get it back.
	/// </summary>
	public class GuardAndLevel
	{
		public CharacterType Guard;
		public int Level;
	}
}
