/*
 * An empty GUIController subclass that adds no members of its own.
 */
using UnityEngine;
using WestModel;

public class Friends : GUIController
{
}
