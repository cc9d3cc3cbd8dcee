/*
 * Drag and drop item adding nothing of its own to UIDragDropItem.
 */
using UnityEngine;
using WestModel;

public class TroopManagementCardSingleDragDrop : UIDragDropItem
{
	public TroopManagementCardSingleDragDrop()
	{
	}
}
