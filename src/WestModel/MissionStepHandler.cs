/*
 * Callback signature for a mission step: given a long time delta, it returns a bool.
 */
namespace WestModel
{
	public delegate bool MissionStepHandler(long deltaTime);
}
