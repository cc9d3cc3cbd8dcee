/*
 * Keeps a GUI object over a building on screen. Start takes the anchor and the camera controller
 * from Building. LateUpdate then scales the object by world zoom each frame and moves it to the
 * anchor's screen position plus a zoom-scaled Offset. If Building is unset when Start runs,
 * cameraController stays null and LateUpdate does nothing.
 */
using UnityEngine;
using WestModel;

public class BuildingIndicator:MonoBehaviour
{
	public Clickable clickable;
	protected CameraController cameraController;

	public BuildingView Building
	{
		get;
		set;
	}
	
	public GameObject Anchor
	{
		get;
		set;
	}

	public Vector3 Offset
	{
		get;
		set;
	}

	protected virtual void Start()
	{
		if(Anchor==null && Building!=null)
		{
			Anchor=Building.visualObject;
		}
		if (Building != null)
		{
			cameraController = Building.town.cameraController;
		}
		if (clickable != null)
		{
			clickable.SetEventHandler(this.OnClick);
		}
	}

	protected virtual void LateUpdate()
	{
		if (cameraController != null)
		{
			if(Anchor==null)
			{
				// When the anchor is gone, the indicator destroys itself.
				Destroy(gameObject);
				return;
			}
			float z=cameraController.GetWorldZoom();
			
			var newScale = new Vector3(z,z,1);
			if(newScale!=transform.localScale)
			{
				transform.localScale=newScale;
			}
			Vector3 projectedPos;
			projectedPos = cameraController.GetScreenPosition( Anchor.transform.position );
			Vector3 newPos=projectedPos+Offset*(z);
			if(newPos!=transform.localPosition)
			{
				transform.localPosition=newPos;
			}
		}
	}

	/// <summary>
	/// Does nothing here; it is virtual so a derived class can handle clicks.
	/// </summary>
	protected virtual void OnClick(GUIEventTarget target,string eventType)
	{
		
	}

}
