using WestModel;

/// <summary>
/// A building waiting for a new place while the town is repositioned; NewPosition stays null
/// until the player has placed it.
/// </summary>
public class RepoBuilding
{
	public BuildingType Type;
	public int Level;
	/// <summary>
	/// The building model's id.
	/// </summary>
	public int ModelId;

	public GridPosition NewPosition { get; set; }
}
