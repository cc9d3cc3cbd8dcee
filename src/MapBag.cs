/*
 * Drives a diamond bag on the map. OpenBag starts its animation and timer, and Update bobs the bag
 * until fxDelay passes. After that it runs the collect command for the bag's tile once and, on
 * success, plays the reward animation and effects. The bag destroys itself after minShowTime once
 * that animation has called back.
 */
using UnityEngine;

public class MapBag : MonoBehaviour {
	public float minShowTime;
	public float fxDelay;
	
	public GameObject openFX;
	public GameObject collectDiamondsEffect;

	private bool IsOpening;
	private bool animCompleted;
	
	private float openTime;
	
	private int diamondAmount;
	private bool fxStarted;
	
	private WestModel.MapTile tileModel;
	
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (IsOpening) {
			if (Time.time - openTime > fxDelay) {
				if (!fxStarted) {
					fxStarted = true;
					WestModel.CollectDiamondBagCommand cmd = new WestModel.CollectDiamondBagCommand(tileModel.MapModel);

					cmd.X = tileModel.GetX();
					cmd.Y = tileModel.GetY();

					WestModel.DrillModelCommandRespond modelRes = (WestModel.DrillModelCommandRespond)GameManager.instance.modelManager.ExecuteCommand(cmd);
					WestModel.DrillModelResult result = modelRes.GetModelResult();

					if (result == WestModel.DrillModelResult.OK) {
						CollectAnim anim = MapManager.instance.hud.CreateCollectAnim(RewardType.Diamonds);
						Vector3 pos = this.transform.position;
						// The reward animation starts 20 world units above the bag, converted to
						// screen space for the HUD.
						pos.y += 20;
						Vector3 screenPos = MapManager.instance.cameraController.GetScreenPosition(pos);

						anim.StartAnimation(screenPos, diamondAmount, new AnimComplete(AnimationComplete), RewardType.Diamonds, 1);
						openFX.SetActive(true);
						
						Helpers.InstantiateToParent(collectDiamondsEffect,this.gameObject);
						
					}
				}
			}
            else {
				//Let's make the bag move a bit up and down
				Vector3 pos = gameObject.transform.localPosition;
				// PingPong moves the local y between 0 and 1 over time while x and z stay.
				gameObject.transform.localPosition = new Vector3(pos.x, Mathf.PingPong(Time.time, 1f), pos.z);
			}
			// Destruction needs the AnimationComplete callback, which is only wired up when the
			// command returned OK.
			if (Time.time - openTime > minShowTime && animCompleted) {
				Destroy(gameObject);
			}
		}
	}
	
	public void SetDiamondAmount(int amount) {
		// Read when the collect animation starts, so it must be set before fxDelay elapses after
		// OpenBag.
		diamondAmount = amount;
	}
	
	public void OpenBag(WestModel.MapTile tileModel) {
		// The tile is replaced even while already opening; the guard only stops the timer and
		// animation from restarting.
		this.tileModel = tileModel;

		if (IsOpening) {
			return;
		}
		animCompleted = false;
		IsOpening = true;
		
		openTime = Time.time;
		GetComponent<Animation>().Play();
	}
	
	public void AnimationComplete(bool isComplete) {
		animCompleted = true;
	}
	

}
