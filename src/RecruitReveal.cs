/*
 * Popup that reveals a recruited unit. SetType fills the labels, shows the sprite for "gunslinger"
 * or "amman" and clears the recruited flag. Clicking the darkened backdrop sets the flag and
 * closes the popup.
 */
using UnityEngine;

public class RecruitReveal : GUIController
{
	public GUIEventTarget clickableDarken;

	public UILabel labelType;

	public UILabel labelName;

	public UILabel labelDescription;

	public UISprite spriteGunslingers;

	public UISprite spriteAmman;

	public RecruitReveal()
	{
	}

	protected override void Start()
	{
		base.Start();
		this.SetEventHandler(this.clickableDarken, new GUIEventHandler(this.OnClickDarken));
		// The popup starts closed once the backdrop handler is wired.
		this.Close(false, null, true);
	}

	public void SetType(string type)
	{
		// Both sprites are hidden first. Any other type string therefore shows no sprite and
		// leaves the labels with their previous text.
		this.spriteGunslingers.gameObject.SetActive(false);
		this.spriteAmman.gameObject.SetActive(false);
		if (type == "gunslinger")
		{
			this.labelType.text = "UNIT";
			this.labelName.text = "5 X GUNSLINGER";
			this.labelDescription.text = "Gunslingers are great guys, for me to poop on.";
			this.spriteGunslingers.gameObject.SetActive(true);
		}
		if (type == "amman")
		{
			this.labelType.text = "SPECIAL UNIT";
			this.labelName.text = "JACK AMMAN";
			this.labelDescription.text = "Speed-up all building upgrades by 1 hour. Can only be used after an attack.";
			this.spriteAmman.gameObject.SetActive(true);
		}
		this.recruited = false;
	}

	protected void OnClickDarken(GUIEventTarget target, string eventType)
	{
		this.recruited = true;
		this.Close(true, null, true);
	}

	/// <summary>
	/// This is false after SetType and becomes true only when the backdrop click closes the popup.
	/// </summary>
	public bool recruited
	{
		get;
		protected set;
	}
}
