using UnityEngine;

/// <summary>
/// Placement of a 3D tutorial character: off screen, on screen, and where its speech bubble goes.
/// </summary>
public class TutorialCharacterData : MonoBehaviour
{
	public Vector3 HiddenPosition;
	public Vector3 VisiblePosition;
	public Vector3 SpeechbubblePositionLandscape;
}
