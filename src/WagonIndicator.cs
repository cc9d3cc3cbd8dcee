using UnityEngine;

/// <summary>
/// HUD marker over a wagon that can be collected; tapping it collects the wagon. It removes itself
/// once its anchor is gone.
/// </summary>
public class WagonIndicator : MonoBehaviour
{
	public Clickable clickable;

	public WagonView Wagon { get; set; }
	public GameObject Anchor { get; set; }

	private void Start()
	{
		if (clickable != null)
		{
			clickable.SetEventHandler(OnClick);
		}
	}

	private void LateUpdate()
	{
		if (Anchor == null)
		{
			Destroy(gameObject);
			return;
		}
		CameraController cameraController = TownManager.instance.townView.cameraController;
		float zoom = cameraController.GetWorldZoom();
		transform.localScale = new Vector3(zoom, zoom, 1f);
		transform.localPosition = cameraController.GetScreenPosition(Anchor.transform.position);
	}

	private void OnClick(GUIEventTarget target, string eventType)
	{
		if (Wagon != null && Wagon.CanBeCollected())
		{
			Wagon.Collect();
		}
	}
}
