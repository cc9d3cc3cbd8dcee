/*
 * Drives a camera that orbits a ground target point, with its pitch chosen from its distance. In
 * each LateUpdate it reads touch or mouse gestures unless GUI input blocks them. It then moves the
 * target by a timed pan, a lerp, or decaying scroll velocity, and runs any zoom-to animation.
 * After that it rebuilds the pose, clamps the view to world bounds and adds shake. The scrolled
 * and zoomed flags are cleared one frame after movement stops, so code reading them in the same
 * frame still sees the gesture.
 */
using UnityEngine;
using System.Collections;

public class CameraController : MonoBehaviour {

	public float distance = 50;
	public float minDistance = 30;
	public float maxDistance = 100;
	public float minPitch = 25;
	public float maxPitch = 45;
	public float damping = 0.10f;
	/// <summary>
	/// Pixels the pointer must travel from touch-down before dragging starts moving the camera.
	/// </summary>
	public int scrollTreshold = 5;
	
	/// <summary>
	/// Fraction of the remaining gap closed per frame at 60 fps while lerping. MoveTo(target,
	/// velocity) overwrites it.
	/// </summary>
	public float lerpSpeed = 0.2f;
	
	/// <summary>
	/// World x/z limits. CheckBounds keeps the ground points under the screen edges inside them.
	/// </summary>
	public float boundsLeft = -320;
	public float boundsRight = 320;
	public float boundsTop = 320;
	public float boundsBottom = -320;
	
	public float doubleTapZoomIn = 0.2f;
	public float doubleTapZoomOut = 0.7f;
	public float doubleTapZoomSpeed = 0.15f;
	public float doubleTapTreshold = 0.33f;
	
	public float minZoom = 0.8f;
	public float maxZoom = 1.0f;

	public float swipeSensitivity = 50.0f;
	public float swipeTolerance = 5.0f;
	
	public float tiltPitch = 80;
	public float tiltSpeed = 0.4f;
	public BoxCollider groundCollider;

	public Vector3 target;
	
	public Vector2 uiFitMargin;
	
	/// <summary>
	/// Upper limit on the weight the previous velocity or zoom step gets when smoothing new pointer
	/// input.
	/// </summary>
	public float scrollSmoothingWindow = 1.0f;
	
	public float CameraMinDistance = 400.0f;
	public float CameraMaxDistance = 1800.0f;
	
	public float WorldBoundsForMaxDistance = 340.0f;
	
	/// <summary>
	/// World heights that UpdateCamera uses to derive the far and near clip planes.
	/// </summary>
	public float refTop = -10.0f;
	public float refBottom = 80.0f;
	
	public event System.Action OnCameraUpdated;
	
	// PROPERTIES -------------------------------
	public bool scrolled { get; protected set; }	// true frame camera moved with this script
	public bool scrollEnabled { get; set; }
	public bool zoomed { get; protected set; }	// true frame camera zoomed with this script
	public bool TiltEnabled;
	
	// a catch all property so we know to skip input when camera is messing about
	// used by touchinput
	public bool inMotion {
		get {
			return (panning || scrolled || scrollStarted || zoomed || velocity.magnitude > 0.01f);
		}
	}
	
	public Vector2 scrolledAmount { get; protected set; }

	public bool lerping { get; protected set; }
	
	public bool panning { get; protected set; }
	// ------------------------------------------
	private void Start() {
		if(distance < 0)
			distance = 50;
		
		fov = GetComponent<Camera>().fieldOfView;
		
		offset = new Vector3(0,0,0);
		UpdateOrientation();
		
		// An id of -1 means no finger or button is assigned to that gesture.
		scrollingId = -1;
		zoomingId = -1;
		swipeId = -1;
		scrollEnabled = true;
		isTilted = false;
		isTilting = false;
		TiltEnabled = true;
		
		zoomStartDistance = 0;
		zoomStartLocation = Vector3.zero;
		isZooming = false;
		zoomTime = 0;
	}

	private void LateUpdate() {
		if(GameManager.instance != null) {
			// Input is read unless a GUI action is active that disallows touch gestures. Mouse
			// handling runs only when there are no touches.
			if (!(GameManager.instance.guiAction && !GameManager.instance.guiActionAllowTouchGestures)) {
				if (Input.touchCount > 0)
					UpdateTouchGestures();
				else
					UpdateMouseGestures();
			}
		}
		
		if(panning) {
			// Cosine ease-in-out over panT in 0..1. For example, panT 0.25 gives blend 0.5·(1 −
			// cos 45°) ≈ 0.146, and panT 0.5 gives 0.5.
			panT = Mathf.Min(panT + panSpeed * Time.smoothDeltaTime, 1);
			float blend = 0.5f * ( 1 - Mathf.Cos(panT * Mathf.PI));
			target= Vector3.Lerp(panStartPosition, panEndPosition, blend);
			distance = Mathf.Lerp(panStartDistance, panEndDistance, blend);
			
			if(panT == 1) {
				panning = false;
				StartCoroutine(ClearScrolled());
			}
		} else if(lerping) {
			// Exponential approach: at 60 fps with lerpSpeed 0.2, each frame closes 20% of the
			// remaining gap. Lerping ends within 1 unit.
			target = Vector3.Lerp(target, lerpTarget, lerpSpeed * 60 * Time.smoothDeltaTime);
			if(Vector3.Distance(target, lerpTarget) < 1) {
				lerping = false;
				StartCoroutine(ClearScrolled());
			}
		} else {
			target += velocity * Time.smoothDeltaTime;
			// Inertia decays by damping·60·dt per frame, so 0.1 at 60 fps removes 10% of the speed
			// each frame.
			velocity = Vector3.Lerp(velocity, Vector3.zero, damping * 60 * Time.smoothDeltaTime);
		}
		
		if(isZooming) {
			// This runs after the movement branch, so a zoom-to animation overrides the target set
			// above unless lerping is active.
			UpdateZoomTo();
		}
		
		UpdateOrientation();
		// Shake runs after UpdateOrientation has reassigned localPosition, so each frame's random
		// offset replaces the previous one instead of accumulating.
		UpdateShake();
		
		if(OnCameraUpdated != null) {
			OnCameraUpdated();
		}
	}
	
	public void CancelPan() {
		panning = false;
	}
	
	/// <summary>
	/// The pan lasts time seconds because panT grows by 1/time per second. It keeps scrolled true
	/// until LateUpdate finishes it.
	/// </summary>
	public void StartPan(Vector3 endPosition, float endDistance, float time) {
		panT = 0;
		panSpeed = 1.0f / time;
		panStartPosition = target;
		panStartDistance = distance;
		panEndPosition = endPosition;
		panEndDistance = endDistance;
		panning = true;
		scrolled = true;
	}
	
	/// <summary>
	/// Clears the motion flags. Scroll velocity and any zoom-to animation are left untouched.
	/// </summary>
	public void Reset(Vector3 position, float distance) {
		target = position;
		this.distance = distance;
		scrolled = false;
		zoomed = false;
		panning = false;
		lerping = false;
		UpdateOrientation();
	}
	
	/// <summary>
	/// Maps distance onto minZoom..maxZoom. With the defaults, a distance of 65 gives 0.9.
	/// </summary>
	public float GetWorldZoom() {
		float normalizedDistance = Mathf.InverseLerp(minDistance, maxDistance, distance);
		return Mathf.Lerp(minZoom, maxZoom, normalizedDistance);
	}

	public Vector3 GetScreenPosition(Vector3 worldPosition) {
		return GetScreenPosition(GetComponent<Camera>(), worldPosition);
	}
	
	public void UpdateZoomTo() {
		// zoomTime grows by 1.8 per second, so the animation lasts about 0.56 s. Lerp clamps the
		// parameter, so the last frame lands exactly on the targets.
		zoomTime += Time.deltaTime * zoomSpeed;
		if(!lerping)
			target = Vector3.Lerp(zoomStartLocation, zoomTarget, zoomTime);
		distance = Mathf.Lerp(zoomStartDistance, zoomTargetDistance, zoomTime);
		
		if(zoomTime > 1) {
			isZooming = false;
			zoomTime = 0f;
		}
	}
	
	protected static float zoomSpeed = 1.8f;

	/// <summary>
	/// The start pose is remembered so ZoomBack can return to it. A later ZoomBack stores the
	/// zoomed pose in turn, so repeated calls alternate between the two.
	/// </summary>
	public void ZoomTo(Vector3 target, float zoomDistance) {
		zoomStartLocation = this.target;
		zoomStartDistance = distance;
		zoomTargetDistance = zoomDistance;
		zoomTarget = target;
		isZooming = true;
	}
	
	public void ZoomBack() {
		// A zero distance and a zero location mean nothing is remembered, which is the state
		// ResetZoomTo sets.
		if(zoomStartDistance != 0 && zoomStartLocation != Vector3.zero) {
			ZoomTo(zoomStartLocation, zoomStartDistance);
		}
	}
	
	public void ResetZoomTo() {
		zoomStartDistance = 0;
		zoomStartLocation = Vector3.zero;
	}
	
	public void MoveTo(Vector3 target) {
		scrolled = true;
		lerping = true;
		lerpTarget = target;
		// Zeroing velocity stops any scroll inertia. The two-argument overload keeps the velocity
		// and permanently replaces lerpSpeed.
		velocity = Vector3.zero;
	}
	
	public void MoveTo(Vector3 target, float velocity) {
		scrolled = true;
		lerping = true;
		lerpTarget = target;
		lerpSpeed = velocity;
	}
	
	protected Vector3 zoomStartLocation;
	protected float zoomStartDistance;
	protected Vector3 zoomTarget;
	protected float 	zoomTargetDistance;
	protected bool		isZooming;
	protected float zoomTime;
	
	public void Shake(float amplitude, float duration) {
		shakeAmplitude = amplitude;
		shakeDuration = duration;
		shakeTime = duration;
	}
	
	protected void UpdateShake() {
		if(shakeTime > 0) {
			// Intensity falls linearly from 1 to 0. For example, amplitude 2 halfway through gives
			// offsets of up to 1 unit in a random direction.
			float intensity = shakeTime / shakeDuration;
			shakeTime = Mathf.Max(shakeTime - Time.deltaTime, 0);
			Vector3 currentShake = UnityEngine.Random.insideUnitSphere * shakeAmplitude * intensity;
			transform.localPosition += currentShake;
		}
	}
	
	protected float panT;
	protected float panSpeed;
	protected Vector3 panStartPosition;
	protected float panStartDistance;
	protected Vector3 panEndPosition;
	protected float panEndDistance;
	
	protected float fov;
	
	protected bool pendingDoubleTap;
	protected float doubleTapDistance;
	protected float shakeAmplitude;
	protected float shakeDuration;
	protected float shakeTime;
	
	protected bool isTilted;
	protected bool isTilting;
	protected float tiltStartPitch;
	protected float tiltStartTime;

	protected Vector3 offset;
	protected int scrollingId;
	protected int zoomingId;
	protected int swipeId;
	protected Vector2 swipeStart0;
	protected Vector2 swipeStart1;
	protected Vector2 prevPosition0;
	protected Vector2 prevPosition1;
	protected float prevScreenDistance;
	protected float prevZoomDelta;
	protected Vector2 scrollFactors;

	protected Vector2 delta;
	protected Vector3 velocity;
	protected bool scrollStarted;

	protected Vector3 lerpTarget;
	
	protected void UpdateDoubleTap() {
		// The first tap opens a window of doubleTapTreshold seconds. A second tap inside it zooms
		// out when the camera is in the nearest quarter of the range and zooms in otherwise. With
		// min 30 and max 100, a distance below 47.5 heads to 79, and any other distance heads to
		// 44.
		if(Input.GetMouseButtonDown(0) && scrollEnabled) {
			if(pendingDoubleTap) {
				CancelInvoke("ClearDoubleTap");
				ClearDoubleTap();
				if(distance - minDistance < (maxDistance - minDistance) * 0.25f) {
					doubleTapDistance = Mathf.Lerp(minDistance, maxDistance, doubleTapZoomOut);
				} else {
					doubleTapDistance = Mathf.Lerp(minDistance, maxDistance, doubleTapZoomIn);
				}
			} else {
				pendingDoubleTap = true;
				Invoke("ClearDoubleTap", doubleTapTreshold);
			}
		}
		
		// Eases 15% of the remaining gap per call and stops once within 1 unit.
		if(doubleTapDistance != 0) {
			distance = Mathf.Lerp(distance, doubleTapDistance, doubleTapZoomSpeed);
			if(Mathf.Abs(doubleTapDistance - distance) < 1)
				doubleTapDistance = 0;
		}
	}
	
	protected void ClearDoubleTap() {
		pendingDoubleTap = false;
	}
	
	protected void CheckBounds() {
		// Casts rays onto the ground at the midpoints of the left, right, bottom and top screen
		// edges. The target shifts by each overshoot; for example, a left edge at x = −330 against
		// boundsLeft −320 moves target.x by +10.
		Vector2 screenPosition = new Vector2();
		Vector3 worldPosition = new Vector3();
		
		Vector3 newTarget = target;
		screenPosition.x = 0; screenPosition.y = Screen.height * 0.5f;
		GetWorldPosition(ref screenPosition, ref worldPosition);
		newTarget.x -= Mathf.Min(worldPosition.x - boundsLeft, 0);
		screenPosition.x = Screen.width; screenPosition.y = Screen.height * 0.5f;
		GetWorldPosition(ref screenPosition, ref worldPosition);
		newTarget.x -= Mathf.Max(worldPosition.x - boundsRight, 0);
		screenPosition.x = Screen.width * 0.5f; screenPosition.y = 0;
		GetWorldPosition(ref screenPosition, ref worldPosition);
		newTarget.z -= Mathf.Min(worldPosition.z - boundsBottom, 0);
		screenPosition.x = Screen.width * 0.5f; screenPosition.y = Screen.height;
		GetWorldPosition(ref screenPosition, ref worldPosition);
		newTarget.z -= Mathf.Max(worldPosition.z - boundsTop, 0);
		
		// A correction moves the transform immediately and ends any lerp, so the lerp cannot keep
		// pushing past the bounds.
		if(target != newTarget) {
			target = newTarget;
			transform.localPosition = target + offset;
			lerping = false;
		}
	}
	
	/// <summary>
	/// Only groundCollider is tested, out to 20000 units.
	/// </summary>
	protected void GetWorldPosition(ref Vector2 screenPosition, ref Vector3 worldPosition) {
		Ray ray = GetComponent<Camera>().ScreenPointToRay(screenPosition); 
		RaycastHit hit;
		if(!groundCollider.Raycast(ray, out hit, 20000)) {
			Debug.LogError("GetWorldPosition failed: Screenpos: " + screenPosition + " Ray: " + ray + " Camera near/far: " + GetComponent<Camera>().nearClipPlane + "/" + GetComponent<Camera>().farClipPlane);
		}
		worldPosition = hit.point;
	}
	
	protected void UpdateCamera() {
		// Pitch follows distance: with the defaults, distance 65 gives t = 0.5 and pitch 35°.
		// During a tilt transition, pitch instead blends between tiltStartPitch and tiltPitch over
		// tiltSpeed seconds.
		distance = Mathf.Clamp(distance, minDistance, maxDistance);
		
		float t = (distance - minDistance) / (maxDistance - minDistance);
		
		float pitch;
		
		if(isTilting) {
			float passed = Time.time - tiltStartTime;
			float tiltT = Mathf.InverseLerp(0, tiltSpeed, passed);
			if(isTilted)
				pitch = Mathf.Lerp(tiltStartPitch, tiltPitch, tiltT);
			else
				pitch = Mathf.Lerp(tiltPitch, tiltStartPitch, tiltT);
			if(tiltT == 1)
				isTilting = false;
		} else if(isTilted) {
			pitch = tiltPitch;
		} else {
			pitch = Mathf.Lerp(minPitch, maxPitch, t);
		}
		
		Quaternion newOrientation = new Quaternion();
		newOrientation.eulerAngles = new Vector3(pitch, 0, 0);
        transform.localRotation = newOrientation;
		
		// The camera sits above and behind the target in the y/z plane. At distance 65 and pitch
		// 35°, the offset is y ≈ 37.3 and z ≈ −53.2.
		float rad = pitch * Mathf.Deg2Rad;
		offset.y = distance * Mathf.Sin(rad);
		offset.z = -distance * Mathf.Cos(rad);
		transform.localPosition = target + offset;
		
		// World units per screen pixel near the target, found by projecting 1-unit steps along x
		// and z and measuring their pixel offset from the screen center. Scrolling and zooming use
		// these factors to turn pixel deltas into world motion.
		Vector3 screenShift = GetComponent<Camera>().WorldToScreenPoint(target + new Vector3(1, 0, 0));
		scrollFactors.x = 1.0f / (screenShift.x - Screen.width * 0.5f);
		screenShift = GetComponent<Camera>().WorldToScreenPoint(target + new Vector3(0, 0, 1));
		scrollFactors.y = 1.0f / (screenShift.y - Screen.height * 0.5f);
		
		
		// We want constant pixel fitting across plattforms
		float fov = GetFieldOfView();
		if(GetComponent<Camera>().fieldOfView != fov) {
			GetComponent<Camera>().fieldOfView = fov;
		}
		
		
		// very tight near plane for precision.
		float rad2 = fov / 2 * Mathf.Deg2Rad;
		float Cos = Mathf.Cos(rad2);
		float Sin = Mathf.Sin(rad2);
		
		// These are the upper and lower frustum edge rays in world space, and their negated y is
		// how fast each ray descends per unit of length.
		Vector3 direction = transform.GetComponent<Camera>().transform.TransformDirection(0, Sin, Cos);
		Vector3 direction2 = transform.GetComponent<Camera>().transform.TransformDirection(0, -Sin, Cos);
		
		float tangent1 = -direction.y;
		float tangent2 = -direction2.y;
		
		// Far is the length along the upper edge ray until it drops to refTop. Near is the length
		// along the lower edge ray until it drops to refBottom.
		float far = (transform.GetComponent<Camera>().transform.position.y - refTop) / tangent1;
		float near = (transform.GetComponent<Camera>().transform.position.y - refBottom) / tangent2;
		
		GetComponent<Camera>().nearClipPlane = near;

		GetComponent<Camera>().farClipPlane = far;
	}

	/// <summary>
	/// On portrait screens the stored vertical FOV scales by height/width; for example, 30° at
	/// 1080×1920 becomes about 53.3°.
	/// </summary>
	private float GetFieldOfView() 
	{
		float fov = this.fov;
		
		if(Screen.height > Screen.width) {
			fov = this.fov * Screen.height / Screen.width;
		}
		
		return fov;
	}
	
	protected void UpdateOrientation() {
		UpdateCamera();
		// The pose must be updated before CheckBounds so that its edge raycasts use the current
		// camera.
		CheckBounds();
	}
	
	protected void UpdateTouchGestures() {
		// device is touchscreen
		Touch t0 = Input.GetTouch(0);
		
		// deal with begin/cancel/end phase ------
		if(scrollingId == -1 && t0.phase == TouchPhase.Began) {
			// The first finger down becomes the scrolling finger.
			StartScrolling(t0.fingerId, t0.position);
		}
		if(t0.phase == TouchPhase.Canceled || t0.phase == TouchPhase.Ended) {
			if(zoomingId != -1) {
				// If the lifted first finger is not the zooming finger, EndZooming(true) hands
				// scrolling over to the remaining zooming finger.
				EndZooming(zoomingId == t0.fingerId ? false : true);
			} else
				EndScrolling();
		}
		
		if(Input.touchCount >= 2) {
			Touch t1 = Input.GetTouch(1);
			
			// t2 is whichever of the first two touches is not the scrolling finger, so a new
			// second finger starts a pinch.
			Touch t2 = t0.fingerId == scrollingId ? t1 : t0;
			if(t2.phase == TouchPhase.Began) {
				StartZooming(t2.fingerId, t0.position, t1.position);
			} else if(t1.phase == TouchPhase.Canceled || t1.phase == TouchPhase.Ended) {
				if(scrollingId == t1.fingerId)
					EndScrolling();
				else
					EndZooming(false);
			}
			
			if(t0.fingerId == scrollingId) {
				// When the first touch is the scrolling finger, both fingers' movement adds into
				// the scroll delta.
				UpdateScrolling(t0.position, t1.position);
			} else if(t1.fingerId == scrollingId) {
				UpdateScrolling(t1.position, null);
			}
			
			if(zoomingId != -1 && swipeId == -1)
				UpdateZooming(t0.position, t1.position);
		} else if(t0.fingerId == scrollingId) {
			UpdateScrolling(t0.position, null);
		}
	}
	
	protected void UpdateMouseGestures() {
		if(Input.GetMouseButtonDown(0)) {
			// The left button acts as a scrolling finger with id 0.
			StartScrolling(0, Input.mousePosition);
		} else if(Input.GetMouseButtonUp(0)) {
			EndScrolling();
		} else if(scrollingId != -1) {
			UpdateScrolling(Input.mousePosition, null);
		}
		
		if(Input.GetMouseButtonDown(1)) {
			// The right button pinches between the screen origin and the mouse, so moving the
			// mouse away from the bottom-left corner zooms in.
			StartZooming(1, Vector2.zero, Input.mousePosition);
		} else if(Input.GetMouseButtonUp(1)) {
			EndZooming(false);
		} else if(zoomingId != -1) {
			UpdateZooming(Vector2.zero, Input.mousePosition);
		}
	}
	
	protected void StartScrolling(int id, Vector2 position) {
		scrollingId = id;
		prevPosition0 = position;
		// Each new press must cross scrollTreshold again before it moves the camera.
		scrollStarted = false;
		scrolled = false;
	}
	
	public void EndScrolling() {
		scrollingId = -1;
		scrollStarted = false;
		StartCoroutine(ClearScrolled());
	}
	
	protected IEnumerator ClearScrolled() {
		// Waits one frame so readers later in this frame still see scrolled as true.
		yield return 0;
		scrolled = false;
	}
	
	protected void UpdateScrolling(Vector2 position0, Vector2? position1) {
		Vector2 position1Delta = Vector2.zero;
		if(position1 != null) {
			position1Delta = position1.Value - prevPosition1;
		}
		// prevPosition0 advances only after scrolling has started, so before that the delta is
		// measured from the touch-down point. With a threshold of 5, two 3-pixel moves start the
		// scroll on the second frame.
		delta = (position0 - prevPosition0) + position1Delta;
		
		if(scrollStarted) {
			if(delta.x != 0 || delta.y != 0) {
				scrolled = true;
				scrolledAmount = delta;
			}
			Vector3 pointerVelocity = Vector3.zero;
			// The pixel delta is negated, so the ground follows the pointer.
			pointerVelocity.x = -delta.x * scrollFactors.x / Time.smoothDeltaTime;
			pointerVelocity.z = -delta.y * scrollFactors.y / Time.smoothDeltaTime;
			float smoothing = Mathf.Min(scrollSmoothingWindow, velocity.magnitude);
			// The weight of the previous velocity is its own speed, capped at
			// scrollSmoothingWindow. At speed 0.5 the new velocity is (pointer + 0.5·v)/1.5; at
			// speed 1 or more, it is the plain average.
			velocity = (pointerVelocity + smoothing * velocity) / (smoothing + 1.0f);
			prevPosition0 = position0;
		}
		if(scrollEnabled && !scrollStarted && delta.magnitude >= scrollTreshold) {
			scrollStarted = true;
			prevPosition0 = position0;
		}
	}
	
	protected void StartSwipe(int swipeId, Vector2 position0, Vector2 position1) {
		if(!TiltEnabled)
			return;
		this.swipeId = swipeId;
		this.swipeStart0 = position0;
		this.swipeStart1 = position1;
	}
	
	protected void UpdateSwipe(Vector2 position0, Vector2 position1) {
		if(!TiltEnabled)
			return;
		// A change in finger spacing greater than swipeTolerance ends the swipe, treating it as a
		// pinch.
		if(Mathf.Abs (Vector2.Distance(position0, position1) - Vector2.Distance(swipeStart0, swipeStart1)) > swipeTolerance) {
			swipeId = -1;
		}
		// The trigger sums the first finger's full travel and half of the second finger's travel.
		// Moving down on screen untilts and moving up tilts; a swipe that would not change the
		// state does nothing.
		if(Vector2.Distance(position0, swipeStart0) + Vector2.Distance(position1, swipeStart1) / 2.0f > swipeSensitivity) {
			swipeId = -1;

			if(swipeStart0.y > position0.y) {
				if(!isTilted) {
					return;
				}
				isTilted = false;
			} else {
				if(isTilted) {
					return;
				}
				isTilted = true;
			}
			
			float t = Mathf.Clamp(distance, minDistance, maxDistance);
		
			float t2 = (t - minDistance) / (maxDistance - minDistance);
			// The tilt starts from the distance-derived pitch, which UpdateCamera blends toward or
			// away from tiltPitch.
			tiltStartPitch= Mathf.Lerp(minPitch, maxPitch, t2);
				
			tiltStartTime = Time.time;
			
			isTilting = true;
		}
	}
	
	protected void EndSwipe() {
		swipeId = -1;
	}
	
	protected void StartZooming(int id, Vector2 position0, Vector2 position1) {
		if(!scrollEnabled)
			return;
		zoomingId = id;
		Vector2 screenDistance = position1 - position0;
		prevScreenDistance = screenDistance.magnitude;
		prevZoomDelta = 0;
		prevPosition1 = position1;
		zoomed = false;
		// Starting a pinch cancels any double-tap zoom still in progress.
		doubleTapDistance = 0;
	}
	
	protected void EndZooming(bool switchTouch) {
		if(switchTouch) {
			scrollingId = zoomingId;
			// The zooming finger takes over scrolling, with its last position as the scroll
			// reference.
			prevPosition0 = prevPosition1;
		}
		zoomingId = -1;
		StartCoroutine(ClearZoomed());
	}
	
	protected IEnumerator ClearZoomed() {
		yield return 0;
		zoomed = false;
	}
	
	protected void UpdateZooming(Vector2 position0, Vector2 position1) {
		Vector2 screenDistance = position1 - position0;
		float screenDistanceMagnitude = screenDistance.magnitude;
		if(screenDistanceMagnitude != prevScreenDistance) {
			zoomed = true;
		}
		// Spreading the fingers makes zoomDelta negative and brings the camera closer. For
		// example, spacing going from 200 to 180 px with no prior step gives 20; with
		// scrollFactors.x 0.2, distance grows by 40.
		float zoomDelta = prevScreenDistance - screenDistanceMagnitude;
		float smoothing = Mathf.Min(scrollSmoothingWindow, Mathf.Abs(prevZoomDelta));
		float zoomAmount = (zoomDelta + smoothing * prevZoomDelta) / (smoothing + 1.0f);
		distance += zoomAmount * scrollFactors.x * 10.0f; // we have to admit zoom distance is a bit short.
		distance = Mathf.Clamp(distance, minDistance, maxDistance);
		prevZoomDelta = zoomAmount;
		prevScreenDistance = screenDistanceMagnitude;
		prevPosition1 = position1;
		UpdateOrientation();
	}
	
	public void SetMaxDistance() {
		minDistance = CameraMinDistance;
		// Max distance scales with boundsTop relative to WorldBoundsForMaxDistance. With the
		// defaults, 1800·320/340 ≈ 1694, and it never drops below CameraMinDistance.
		maxDistance = Mathf.Max(CameraMinDistance, CameraMaxDistance * (boundsTop / WorldBoundsForMaxDistance));
		UpdateCamera();
	}
	
	public void AdjustToFitUI(GameObject ui, Camera uiCamera) {
		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(ui.transform);
		Vector3 min = GetScreenPosition(uiCamera, bounds.min);
		Vector3 max = GetScreenPosition(uiCamera, bounds.max);
		
		int width = (int) (Screen.width / Helpers.GetPixelRatio());
		int height = (int) (Screen.height / Helpers.GetPixelRatio());
		
		Vector2 margin = uiFitMargin;
		Vector2 move = Vector2.zero;
		// Computes the pixel shift needed to keep the widget's bounds inside the screen minus the
		// margin. Screen y runs from 0 at the top to −height at the bottom. When a widget
		// overflows both sides of an axis, the right or bottom correction wins.
		move.x = min.x - margin.x < 0 ? (min.x - margin.x) : move.x;
		move.y = max.y + margin.y > 0 ? (max.y + margin.y) : move.y;
		move.x = max.x + margin.x > width ? (max.x - width + margin.x) : move.x;
		move.y = min.y - margin.y < -height ? (min.y + height - margin.y) : move.y;
		
		Vector3 position = target + new Vector3(move.x * scrollFactors.x, 0, move.y * scrollFactors.y) * Helpers.GetPixelRatio();
		MoveTo(position);
	}
	
	// we have to do the conversion because rere origin is the actual center
	// of the screen, while camera etc works from a bottom left corner approach
	public static Vector3 GetScreenPosition(Camera camera, Vector3 worldPosition) {
		Vector3 screenPos = camera.WorldToScreenPoint(worldPosition);
		// The y axis runs from 0 at the top of the screen down to −height, and both axes are
		// divided by the pixel ratio. Depth is dropped.
		screenPos.y -= Screen.height;
		screenPos /= Helpers.GetPixelRatio();
		screenPos.z = 0;
		return screenPos;
	}
}
