/*
 * A wagon brings a currency to a collect point and shows a collect indicator when it arrives. When
 * collected, it asks the model to loot the reward, caps the shown amount by free storage, and
 * plays a collect animation before sending the wagon on. The collecting flag blocks repeated
 * collects from the start of Collect until the animation callback or a failure clears it.
 */
using UnityEngine;
using WestModel;

public class CurrencyWagonView : WagonView 
{
	private bool collecting = false;
	public CurrencyType type
	{
		get;
		protected set;
	}
	private WagonIndicator indicator;
	public void SetType(CurrencyType type)
	{
		this.type = type;
	}

    public void AnimationComplete(bool complete)
	{
		Go();
		collecting = false;
	}
	
	protected override void Update()
	{
		base.Update();

		if(animate)
		{
			// Animation speed follows velocity but never drops below half speed.
			animator.speed = Mathf.Max(velocity, 0.5f);
		}

	}
	
	public override void Collect()
	{
		if(type == CurrencyType.None)
			return;
		collecting = true;
		int reward = GameManager.instance.playerModel.Map.GetRewardAmount(type);
		int actualReward = 0;
		CurrencyModel model = GameManager.instance.playerModel.GetCurrency(type);
		// Full storage stops here with a notification. Otherwise the shown amount is capped: a
		// reward of 500 with 900 of 1000 stored shows 100 and also shows the storage-full notice.
		if(model.Value == model.Max)
		{
			collecting = false;
			TownManager.instance.townView.DisplayStorageFullNotification(type);
			return;
		}
		if(reward + model.Value > model.Max)
		{
			actualReward = model.Max - model.Value;
		}
		else
		{
			actualReward = reward;
		}
		LootRewardCommand command = new LootRewardCommand(GameManager.instance.playerModel.Map);
		command.CurrencyType = type;
		DrillModelCommandRespond response = (DrillModelCommandRespond)GameManager.instance.modelManager.ExecuteCommand(command);
		DrillModelResult modelResult = response.GetModelResult();
		
		if(modelResult == DrillModelResult.OK)
		{
			RewardType rewardType = RewardType.None;
			if(type == CurrencyType.Coins)
			{
				rewardType = RewardType.Coins;
			}
			else if(type == CurrencyType.Goods)
			{
				rewardType = RewardType.Goods;
			}
			CollectAnim collectAnim = TownManager.instance.townView.hud.CreateCollectAnim(rewardType);
			
			Vector3 animStart = this.Wagon.gameObject.transform.position;
			animStart.y+=20;//so animation doesn´t trigger on wagon spawn
			
			Vector3 startCoinPosition = TownManager.instance.cameraController.GetScreenPosition(animStart);
			collectAnim.StartAnimation(startCoinPosition, actualReward, new AnimComplete(AnimationComplete), rewardType);
			// The indicator created in WaypointReached is removed once the collect succeeds.
			GameObject.Destroy(indicator.gameObject);
			
			if(reward != actualReward)
			{
				TownManager.instance.townView.DisplayStorageFullNotification(type);	
			}
		}
		else
		{
			collecting = false;
		}
	}
	
	protected override bool AllowMove()
	{
		return true;
	}
	
	public override bool CanBeCollected()
	{
		return HasArrived() && !collecting;
	}
	
	protected override void WaypointReached()
	{
		// A wagon of type None gets no indicator, and Collect ignores it.
		if(type != CurrencyType.None)
		{
			indicator = TownManager.instance.townView.hud.CreateWagonCollectIndicator(this);
			indicator.Anchor = collectPosition;
		}
	}
	
	protected override void WagonDestroyed()
	{		
	}
	
}
