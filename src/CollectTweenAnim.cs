/*
 * Flies this object from its start position to where Target appears on screen, even when Target
 * sits under another camera, after an optional Delay that can pulse its scale. It shrinks on the
 * way unless DisableScale is set, and in the last 30% TweenTarget scales from TweenSize back to 1.
 * On arrival, or if disabled earlier, CompletedDelegate is called once and the object destroyed.
 */
using UnityEngine;

public class CollectTweenAnim : MonoBehaviour
{
	public float Delay;
    public float Speed; 
    public GameObject Target;
    public GameObject TweenTarget;
    public bool TweenTargetEnabled;
    public float TweenSize;
    public CollectTweenAnimComplete CompletedDelegate;
    public bool DisableScale;

	public bool ZoomOnDelay;
	public float ZoomOnDelayAmount;

	public bool ConstantSpeed;

    private float startTime;
    private Transform cachedTransform;
    private Vector3 startPosition;
    private Vector3 targetPosition;

	private float timeByConstantSpeed;
    /// <summary>
    /// Set before calling CompletedDelegate, because Destroy also triggers OnDisable, which would
    /// otherwise report completion a second time.
    /// </summary>
    private bool destroyed;

	void Start()
    {
        startTime = Time.time;
        cachedTransform = transform;

        startPosition = cachedTransform.position;

        Camera sourceCamera = Helpers.FindComponentInParent<Camera>(gameObject);
        Camera targetCamera = Helpers.FindComponentInParent<Camera>(Target);

		// Projects Target to the screen through its own camera, then back into world space through
		// this object's camera.
		targetPosition = sourceCamera.ScreenToWorldPoint(targetCamera.WorldToScreenPoint(Target.transform.position));

        if (ConstantSpeed && Speed > 0f)
		{
			// Flight time is distance over speed: 6 units at Speed 3 take 2 seconds; without
			// ConstantSpeed a flight takes 1 second.
			timeByConstantSpeed = Vector3.Distance(startPosition, targetPosition) / Speed;
		}
    }

    void OnDisable()
    {
        if (!destroyed)
        {
            destroyed = true;

            if (CompletedDelegate != null)
            {
                CompletedDelegate(this);
            }

            Destroy(gameObject);
        }
    }
	
	void Update()
	{
		float totalTime = 1f;

		if(ConstantSpeed)
		{
			totalTime = timeByConstantSpeed;
		}

        if (startTime + Delay > Time.time)
        {
			if(ZoomOnDelay)
			{
				// Scale rises along a quarter sine from 1 to 1 + ZoomOnDelayAmount, the scale the
				// shrink below then starts from.
				float zoom = Mathf.Sin((Time.time - startTime) / Delay * Mathf.PI * 0.5f) * ZoomOnDelayAmount + 1f;
				cachedTransform.localScale = Vector3.one * zoom;
			}

            return;
        }

        var time = (Time.time - (startTime + Delay)) / totalTime;

        if(!DisableScale)
        {
            cachedTransform.localScale = Vector3.Lerp(Vector3.one * (1 + (ZoomOnDelay ? ZoomOnDelayAmount : 0)), Vector3.zero, time);
        }
        var sinTime = Mathf.Sin(time * Mathf.PI * 0.5f);

        var sinTimeRad = sinTime * Mathf.PI * 0.5f;
        // Eased progress drives x by 1 - cos and y by sin of the same angle, so the path bends
        // into a quarter arc instead of a straight line.
        var x = Mathf.Lerp(startPosition.x, targetPosition.x, 1 - Mathf.Cos(sinTimeRad));
        var y = Mathf.Lerp(startPosition.y, targetPosition.y, Mathf.Sin(sinTimeRad));

        cachedTransform.position = new Vector3(x, y, cachedTransform.position.z);

        if (TweenTargetEnabled && time > 0.7f)
        {
            // Maps progress 0.7..1 onto 0..1: time 0.85 gives 0.5.
            UpdateTweenTarget((time - 0.7f)/0.3f);
        }

        if (time > 1)
        {
            if (TweenTargetEnabled)
            {
                UpdateTweenTarget(1);
            }

            if (!destroyed)
            {
                destroyed = true;

                if (CompletedDelegate != null)
                {
                    CompletedDelegate(this);
                }

                Destroy(gameObject);
            }
        }
	}

    private void UpdateTweenTarget(float t)
    {
        var mat = Vector3.Lerp(Vector3.one * Mathf.Max(1, TweenSize), Vector3.one, t);

        TweenTarget.transform.localScale = mat;
    }
}
