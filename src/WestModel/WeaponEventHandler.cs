/*
 * Callback signature that passes a Weapon and a string naming the event type.
 */
namespace WestModel
{
	public delegate void WeaponEventHandler(Weapon weapon, string eventType);
}
