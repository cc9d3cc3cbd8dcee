/*
 * Flies a reward icon from where it sits to a target point along a curved path, then destroys it.
 * SetType chooses the sprite for the reward type and records the start point, end point, delay and
 * duration. Update first counts down the delay, then advances a frame-clamped clock and sets the
 * position each frame.
 */
using UnityEngine;

public class ExtraCollectAnim : MonoBehaviour
{
    public UISprite Icon;
    public string CoinsSprite;
    public string GoodsSprite;
    public string SteelSprite;
    public string DiamondsSprite;
    public string TimeSprite;
    public string StarSprite;
    public string PossePointsSprite;

    private float duration;
    private float delay;
    private Vector3 endPosition;
    protected Vector3 startPosition;
    protected float time;

    /// <summary>
    /// The start point is the current localPosition, so place the object before calling this.
    /// Reward types without a case keep whatever sprite the icon already has.
    /// </summary>
    public void SetType(RewardType type, Vector3 endPosition, int seed, float duration, float delay)
    {
        switch (type)
        {
            case RewardType.Coins:
                Icon.spriteName = CoinsSprite;
                break;
            case RewardType.Goods:
                Icon.spriteName = GoodsSprite;
                break;
            case RewardType.Steel:
                Icon.spriteName = SteelSprite;
                break;
            case RewardType.Diamonds:
                Icon.spriteName = DiamondsSprite;
                break;
            case RewardType.RecruitTime:
                Icon.spriteName = TimeSprite;
                break;
            case RewardType.Star:
                Icon.spriteName = StarSprite;
                break;
            case RewardType.PossePoints:
                Icon.spriteName = PossePointsSprite;
                break;
        }

        this.endPosition = endPosition;

        startPosition = gameObject.transform.localPosition;
        this.delay = delay;
        this.duration = duration;
    }

    private void Update()
    {
        if (delay > 0f)
        {
            delay -= Time.deltaTime;
        }
        else
        {
            // A zero duration leaves the icon where it is and never destroys it.
            if (duration != 0f)
            {
                float t = time / duration;
                // Each frame adds at most 0.033 s, so after a long frame the icon still moves at a
                // limited pace. Progress t is read before this frame's step is added.
                time += Mathf.Min(Time.deltaTime, 0.033f);
                if (time > duration)
                {
                    Destroy(gameObject);
                }
                // The eased angle runs from 0 to π/2. At t = 0.5 the angle is about 1.11 rad,
                // which gives an x factor of 1 − cos ≈ 0.56 and a y factor of sin ≈ 0.90. Vertical
                // travel therefore leads horizontal travel, and the path bends.
                float angle = Mathf.Sin(t * Mathf.PI * 0.5f) * Mathf.PI * 0.5f;
                float posX = Mathf.Lerp(startPosition.x, endPosition.x, 1f - Mathf.Cos(angle));
                float posY = Mathf.Lerp(startPosition.y, endPosition.y, Mathf.Sin(angle));
                gameObject.transform.localPosition = new Vector3(posX, posY, 0);
            }
        }
    }
}
