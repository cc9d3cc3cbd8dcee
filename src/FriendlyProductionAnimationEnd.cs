using UnityEngine;

/* Attached to a GameObject in a town scene that has the character
 * animations set up for this scene.
 *
 * Called by Flash-animation for friendly production.
 */
public class FriendlyProductionAnimationEnd : MonoBehaviour
{
	/// <summary>
	/// Invoked by name from the animation; renaming it breaks that call.
	/// </summary>
	public void CharacterLeftEnterComplete()
	{
		TownHUD hud = TownManager.instance.townView.hud;
		FriendlyProduction animation = hud.friendlyProduction;
		animation.girlAnimationReady = true;
	}
}
