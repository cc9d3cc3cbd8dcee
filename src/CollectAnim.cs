/*
 * Flies a reward icon from its start point toward a currency end point on screen, with an amount
 * label drifting alongside, then reports completion and destroys itself. A StartAnimation overload
 * must run first. The core overload plays the reward sound, derives the end point from the reward
 * type and screen size, sets the label text and positions, and may spawn extra pieces; the other
 * overloads wrap it. Update then advances time each frame.
 */
using UnityEngine;
using System;

public class CollectAnim : MonoBehaviour
{
	public Vector3 currencyEndOffset;
	public Vector3 amountEndOffset;
	
	public float duration;
	public UISprite currencySprite;
	public UILabel amountLabel;
	public float delay;
	
	protected Vector3 currencyEndPosition;
	protected Vector3 amountEndPosition;
	protected Vector3 startPosition;
	
	protected float time;
	
	protected AnimComplete animComplete;
	
	void Update()
	{
		// Each step is capped at 0.033 s, so a frame hitch slows the animation instead of skipping
		// ahead.
		time += Mathf.Min(Time.deltaTime, 0.033f);
		
		if(amountLabel != null)
		{
			// The label moves across delay plus duration, while the sprite below waits out the
			// delay first.
			amountLabel.transform.localPosition = Vector3.Lerp(startPosition, amountEndPosition, time / (duration + delay));
		}
		
		if(delay > time)
		{
			return;
		}
		if(time > duration + delay)
		{
			if (animComplete != null)
			{
				animComplete(true);
			}
			GameObject.Destroy(gameObject);
		}
		
		// dt runs from 0 to 1 after the delay. At dt 0.5, angular is about 1.11, so x progress (1
		// - cos) is about 0.56 and y progress (sin) is about 0.90, which gives a curved path.
		float dt = (time - delay) / duration;
		
		float angular = Mathf.Sin(dt * Mathf.PI * 0.5f) * Mathf.PI * 0.5f;
		
		float x = Mathf.Lerp(startPosition.x, currencyEndPosition.x, 1 - Mathf.Cos(angular));
		float y = Mathf.Lerp(startPosition.y, currencyEndPosition.y, Mathf.Sin(angular));
	
		currencySprite.transform.localPosition = new Vector3(x, y, 0);
		
	}
	
	public void StartAnimation(Vector3 position, int amount, AnimComplete animComplete, RewardType rewardType, int animationAmount = 1)
	{
		this.animComplete = animComplete;
		StartAnimation(position, amount, rewardType, animationAmount);
	}
	
	public void StartAnimation(Vector3 position, Vector3 endPosition, int amount, RewardType rewardType, int animationAmount = 1)
	{
		StartAnimation(position, amount, rewardType, animationAmount);
		// This is set after the core call, so it overrides the end point derived from the reward
		// type.
		currencyEndPosition = endPosition;
	}
	
	public void StartAnimation(Vector3 position, Vector3 endPosition, string amountText, RewardType rewardType, int animationAmount = 1)
	{
		StartAnimation(position, 0, rewardType, animationAmount);
		currencyEndPosition = endPosition;
		// amountLabel is used here without a null check, so this overload requires it.
		amountLabel.text = amountText;
	}
	
	
	public void StartAnimation(Vector3 position, int amount, RewardType rewardType, int animationAmount = 1)
	{

		if(rewardType == RewardType.Coins)
		{
			AudioManager.PlayEffect(AudioManager.instance.AddingCoins, false, false);
		}
		else if(rewardType == RewardType.Goods)
		{
			AudioManager.PlayEffect(AudioManager.instance.AddingGoods, false, false);
		}
		else if(rewardType == RewardType.Steel)
		{
			AudioManager.PlayEffect(AudioManager.instance.AddingSteel, false, false);
		}
		else if(rewardType == RewardType.Diamonds)
		{
			AudioManager.PlayEffect(AudioManager.instance.UseDiamonds, false, false);
		}
		else if(rewardType == RewardType.RecruitTime)
		{
			AudioManager.PlayEffect(AudioManager.instance.AddingTime, false, false);
		}
		else if(rewardType == RewardType.Star)
		{
			AudioManager.PlayEffect(AudioManager.instance.AddingStars, false, false);
		}
		else if(rewardType == RewardType.PossePoints)
		{
			AudioManager.PlayEffect(AudioManager.instance.AddingStars, false, false);
		}
		else if(rewardType == RewardType.Cow)
		{
			AudioManager.PlayEffect(AudioManager.instance.AddingStars, false, false);
		}		
		else if(rewardType == RewardType.Horse)
		{
			AudioManager.PlayEffect(AudioManager.instance.AddingStars, false, false);
		}		
		
		startPosition = position;
		
		// Screen size in UI units.
		float screenWidth = Screen.width / Helpers.GetPixelRatio();
		float screenHeight = Screen.height / Helpers.GetPixelRatio();

		if(rewardType == RewardType.RecruitTime)
		{
			// Recruit time heads for the bottom middle of the screen, with amount read as
			// milliseconds.
			currencyEndPosition = new Vector3(screenWidth/2 - currencyEndOffset.x, - screenHeight - currencyEndOffset.y , 0);
			
			if(amountLabel != null)
			{
				amountLabel.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(amount));
			}
        }
		else if(rewardType == RewardType.Star || rewardType == RewardType.PossePoints || rewardType == RewardType.Cow || rewardType == RewardType.Horse)
		{
			// Stars, posse points, cows and horses use the offset itself as an absolute end point.
			currencyEndPosition = new Vector3(currencyEndOffset.x, currencyEndOffset.y, 0);
			
			if(amountLabel != null)
			{
				amountLabel.text = Helpers.FormatNumber(amount);
			}
		}
		else
		{
			currencyEndPosition = new Vector3(screenWidth - currencyEndOffset.x, -currencyEndOffset.y, 0);
			if(amountLabel != null)
			{
				amountLabel.text = Helpers.FormatNumber(amount);
			}
		}
	
		amountEndPosition = startPosition + amountEndOffset;
		currencySprite.transform.localPosition = startPosition;
		if (amountLabel != null)
		{
			amountLabel.transform.localPosition = startPosition;
		}
		
		//mingle the start coins - give them random different start positions to animate from
		if(animationAmount > 1)
		{
			// Spawns animationAmount extra pieces under the same parent, each given a random delay
			// between 0 and duration.
			for(int i = 0; i < animationAmount; i ++)
			{
				GameObject extraCollectObject = Helpers.InstantiateToParent(TownManager.instance.townView.hud.ExtraCollectPrefab,
					this.gameObject.transform.parent.gameObject );
				
				extraCollectObject.transform.localPosition = startPosition;
				
				ExtraCollectAnim extraCollect = extraCollectObject.GetComponent<ExtraCollectAnim>();
				extraCollect.SetType(rewardType, currencyEndPosition, i, duration, UnityEngine.Random.Range(0, duration));
				
			}
		}
	}
}
