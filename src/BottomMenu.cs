/*
 * Points every anchor in the list at the camera passed in.
 */
using UnityEngine;
using System.Collections.Generic;

public class BottomMenu:MonoBehaviour
{
	
	public List<UIAnchor> anchors;

	public void SetCamera(Camera camera)
	{
		for(int i=0;i<anchors.Count;++i)
		{
			anchors[i].uiCamera=camera;
		}
	}
	
}
