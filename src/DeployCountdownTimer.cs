using UnityEngine;
using WestDataModel;
using WestModel;

/// <summary>
/// Counts down whole seconds until deployment, shows "GO!" when time runs out, then fades the
/// number label out over FadeDelayInMillis milliseconds.
/// </summary>
public class DeployCountdownTimer : MonoBehaviour
{
    public UILabel Header;
    public UILabel Seconds;

    public bool Enabled { get; protected set; }
    public Color Color;

    private WestModel.TownModel townModel;
    public int FadeDelayInMillis = 1000;
    private bool timeout = false;

    public void StartTimer(WestModel.TownModel townModel)
    {
        this.Seconds.color = this.Color;
        this.townModel = townModel;
        this.timeout = false;
        this.Header.gameObject.SetActive(true);
        this.Seconds.gameObject.SetActive(true);
        this.Enabled = true;
        this.gameObject.SetActive(true);
        // Rounds down here, but Update rounds up; at 2500 ms this shows "2" for the first frame
        // and then "3".
        this.Seconds.text = "" + (int)(townModel.DeploymentDelayInMillis / 1000);
    }

    public void StopTimer()
    {
        Enabled = false;
    }

    private void Update()
    {
        if (this.Enabled && GameManager.instance != null && GameManager.instance.modelManager.RaidLogic != null && this.townModel != null) {
            long timeLeftInMillis = this.townModel.DeploymentDelayInMillis - (GameManager.instance.modelManager.Time - this.townModel.DeploymentStartedTime);
            if (!this.timeout) {
                if (timeLeftInMillis > 0) {
                    long milliSecs = timeLeftInMillis % 1000;
                    // Partial seconds round up, so 2001 ms shows "3" and exactly 2000 ms shows
                    // "2".
                    this.Seconds.text = "" + (int)((timeLeftInMillis / 1000) + ((milliSecs > 0) ? 1 : 0));
                    // Each second fades out over its milliseconds.
                    this.Seconds.alpha = Mathf.Clamp01((milliSecs == 0 ? 1 : milliSecs / 1000f));
                } else {
                    this.Header.gameObject.SetActive(false);
                    this.Seconds.text = "GO!";
                    this.timeout = true;
                }
            } else {
                // timeLeftInMillis is now negative, so alpha falls from 1 to 0 over the fade time.
                this.Seconds.alpha = Mathf.Clamp01((this.FadeDelayInMillis - Mathf.Abs(timeLeftInMillis)) / this.FadeDelayInMillis);
                // After the fade time is up, the timer turns itself off and hides the label.
                // StartTimer resets timeout and shows the labels again for the next countdown.
                if (this.FadeDelayInMillis - Mathf.Abs(timeLeftInMillis) < 0) {
                    this.Enabled = false;
                    this.Seconds.gameObject.SetActive(false);
                }
            }
        }
    }
}
