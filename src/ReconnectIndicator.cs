using UnityEngine;

/// <summary>
/// This class controls the Reconnect Indicator button and its state.
/// </summary>
public class ReconnectIndicator : MonoBehaviour
{
    /// <summary>
    /// An array of GameObjects whose visibility will be determined by the current state of the Reconnect Indicator.
    /// </summary>
    public GameObject[] BaseObjects;

    /// <summary>
    /// Reference to the TownHUD.
    /// </summary>
    public TownHUD hud;

    private SignalRClient signalRClient;
    /// <summary>
    /// Stores current state (activated or deactivated) of the Reconnect Indicator GUI element.
    /// </summary>
    private bool isActivated;
    /// <summary>
    /// Initial indicator position. Considered starting and default position (bottom-left).
    /// </summary>
    private Vector3 startPosition;
    
    private void Start() {
        signalRClient = SignalRClient.instance;

        isActivated = gameObject.activeSelf;

        startPosition = transform.localPosition;
    }

    private void Update()
    {
        bool toggledThisFrame = false;

        // Determine if the indicator becomes activated or deactivated this frame
        if ((signalRClient.ShouldShowIndicator && !isActivated)
            || (!signalRClient.ShouldShowIndicator && isActivated))
        {
            // Toggle the isActivated indicator
            isActivated = !isActivated;

            // Set toggledThisFrame to true to trigger active state refresh later
            toggledThisFrame = true;
        }

        // Update the active state of the GameObject if it has been toggled this frame
        if (toggledThisFrame)
        {
            for (int i = 0; i < BaseObjects.Length; ++i)
            {
                BaseObjects[i].SetActive(isActivated);
            }
        }

        // Update the position of the reconnect indicator
        UpdatePosition();
    }

    private void UpdatePosition() {
        // Position indicator above other HUD elements when SpecialOfferHolder is active
        if (hud.SpecialOfferHolder.activeSelf) {
            var newPos = transform.localPosition;
            // Lifted higher when the healing meter is also visible, so the indicator stays clear
            // of it.
            newPos.y = hud.healingMeterContainer.activeSelf && hud.healingMeter.activeSelf ? -280 : -240;
            transform.localPosition = newPos;
        } else{
            // Falls back to the position captured in Start.
            transform.localPosition = startPosition;
        }   
    }
}
