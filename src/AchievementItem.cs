/*
 * Draws one achievement row: its title, description, progress text and bar, reward icon and
 * amount, and a claim area in one of three states. Achievements calls SetValues and then
 * UpdateValues, which reads everything from the stored Achievement. FadeAway starts a per-frame
 * alpha fade that Update applies to every visible widget.
 */
using System;
using System.Collections.Generic;
using WestModel;
using WestModel.Battle;
using WestModel.Definitions;
using UnityEngine;
using Random = UnityEngine.Random;

 /// <summary>
 /// Pairs a reward name, matched against the text before '=' in the achievement's reward string,
 /// with the sprite that shows it.
 /// </summary>
 [Serializable]
 public class RewardSprite {
	public string RewardName;
	public string SpriteName;
}


public class AchievementItem : MonoBehaviour {
	public GUIEventTarget ClickableClaim;
	public GameObject ClaimButton;
	public UILabel Name;
	public UILabel Description;
	public UILabel Progress;
	public UISprite ProgressBar;
	/// <summary>
	/// The progress bar's width in pixels runs from BarMin at 0 percent to BarMax at 100 percent.
	/// </summary>
	public int BarMin = 10;
	public int BarMax = 300;
	public UISprite RewardIcon;
	public UILabel RewardAmount;
	public List<RewardSprite> RewardSprites;
	public Color NormalColor;
	public Color CanClaimColor;
	public Color ClaimedColor;
	public UISprite Background;
	public UILabel ClaimLabel;
	public float ClaimedOffset;
	/// <summary>
	/// Starts fully opaque and only decreases, once FadeAway has been called.
	/// </summary>
	private float alpha = 1f;

	public GameObject ClaimEffect;

	private float speed = 1f;
	private bool fading = false;

	public Achievement Achievement {get; protected set;}

	public void SetValues(Achievement achievement) {
		this.Achievement = achievement;
	}

	public void SetClaimEffect() {
		ClaimEffect.SetActive(true);
	}

	public void FadeAway(float speed) {
		this.speed = speed;
		fading = true;
	}

	public void Update() {
		if (fading) {
			// The fade is linear: at speed 0.4 it takes 2.5 seconds to go from 1 to 0.
			alpha -=Time.deltaTime*speed;
			Name.alpha = alpha;
			Description.alpha = alpha;
			Progress.alpha = alpha;
			ProgressBar.alpha = alpha;
			RewardIcon.alpha = alpha;
			RewardAmount.alpha = alpha;
			Background.alpha = alpha;
			ClaimLabel.alpha = alpha;

			// Fading stops once alpha drops below zero, so the widgets stay at that small negative
			// alpha.
			if (alpha < 0) fading = false;
		}
	}

	public void UpdateValues() {
		SetProgress();
		SetSprite();
		Name.text = LocalizationManager.GetText(Achievement.AchievementDefinition.TitleLocalizationKey);
		Description.text = LocalizationManager.GetText(Achievement.AchievementDefinition.DescriptionLocalizationKey,Achievement.AchievementDefinition.Params);
		
		int temp = 0;
		// The reward string must have the form name=amount; the text after '=' is the count, and
		// if it does not parse, TryParse leaves temp at 0 and the label reads "x0".
		int.TryParse(Achievement.GetRewards().Split('=')[1], out temp);
		RewardAmount.text = "x" + Helpers.FormatNumber(temp);


		// Three states: completed but unclaimed offers the claim button, completed and claimed
		// greys the row out, and anything else just shows the reward.
		if (Achievement.IsCompleted && !Achievement.RewardClaimed) {
			RewardAmount.color = CanClaimColor;
			ClaimLabel.color = CanClaimColor;
			ClaimLabel.effectStyle = UILabel.Effect.Shadow;
			RewardAmount.effectStyle = UILabel.Effect.Shadow;
			ClaimButton.SetActive(true);
			ClaimLabel.text = LocalizationManager.GetText("LOC_ACHIEVEMENT_CLAIM");
		} else if (Achievement.IsCompleted && Achievement.RewardClaimed) {
			ProgressBar.enabled = false;
			ClaimLabel.color = NormalColor;
			ClaimLabel.effectStyle = UILabel.Effect.None;
			// Only the label's vertical position changes; x and z are kept.
			ClaimLabel.gameObject.transform.localPosition = new Vector3(ClaimLabel.gameObject.transform.localPosition.x,ClaimedOffset,ClaimLabel.gameObject.transform.localPosition.z);
			ClaimButton.SetActive(false);
			RewardAmount.enabled = false;
			RewardIcon.enabled = false;
			ClaimLabel.text = LocalizationManager.GetText("LOC_ACHIEVEMENT_CLAIMED");
			Background.color = ClaimedColor;
			Progress.color = ClaimedColor;

		} else {
			RewardAmount.color = NormalColor;
			ClaimLabel.color = NormalColor;
			ClaimLabel.effectStyle = UILabel.Effect.None;
			RewardAmount.effectStyle = UILabel.Effect.None;
			ClaimButton.SetActive(false);
			ClaimLabel.text = LocalizationManager.GetText("LOC_ACHIEVEMENT_REWARD");
		}
	}

	 private void SetProgress() {
		 // The step is clamped to the target, so a step of 12 against a target of 10 reads
		 // "10/10".
		 Progress.text =  Mathf.Min(Achievement.GetProgressStep(),Achievement.GetProgressTarget()) +"/"+ Achievement.GetProgressTarget();

		 int diff = BarMax - BarMin; 

		 // GetProgress is scaled by 0.01 as a percentage and not clamped: with 10 and 300, 50
		 // percent gives 290*0.5+10 = 155 pixels.
		 ProgressBar.width = (int) (diff*Achievement.GetProgress()*0.01f) + BarMin;

		 // With no progress step, the bar is hidden instead of showing its BarMin stub.
		 ProgressBar.enabled = (Achievement.GetProgressStep() != 0) ? true : false;
	}

	private void SetSprite() {
		for (int i = 0; i < RewardSprites.Count; i++) {
			// The loop does not break, so the last matching entry wins; with no match the icon
			// keeps its previous sprite.
			if (RewardSprites[i].RewardName == Achievement.GetRewards().Split('=')[0]) {
				RewardIcon.spriteName = RewardSprites[i].SpriteName;
			}
		}
	}
}
