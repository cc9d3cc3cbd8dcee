/*
 * Removal menu for a selected vegetation object. SetVegetation stores the target and picks the
 * remove icon from its type, and closing or destroying the menu clears the target.
 * SetRemoveListener forwards remove clicks to the caller's handler and ignores a null one.
 */
using UnityEngine;
using WestModel;

public class VegetationMenu : GUIController
{
	public string removeCoinsName;
	public string removeGoodsName;
	public UILabel topicName;
	
	public UISprite iconRemove;
	public UILabel amountRemove;
	
	public GUIEventTarget clickableRemove;
	
	public VegetationView vegetation;
	
	#region implemented abstract members of GUIController
	protected override void Start() {
		base.Start();
	
		this.Close(false, null, true);
	}
	
	protected override void OnClose()
	{
		SetVegetation(null);
	}
	
	#endregion
	
	void OnDestroy() {
		SetVegetation(null);
	}
	
	/// <summary>
	/// Passing null only clears the target and leaves the icon as it was.
	/// </summary>
	public void SetVegetation(VegetationView vegetation) {
		if(this.vegetation != null) {
			this.vegetation = null;
		}
		
		if(vegetation != null) {
			this.vegetation = vegetation;
			iconRemove.spriteName = this.GetRemoveIcon(vegetation.model.Type);
		}
	
	}
	
	public void SetRemoveListener(GUIEventHandler removeHandler) {
		SetEventHandler(clickableRemove, delegate(GUIEventTarget t, string e) {
			if(removeHandler != null) {
				removeHandler(t, e);
			}
		});		
	}
	
	
	/// <summary>
	/// Matches on the lowercased enum name: any name containing "rock" gets the dynamite icon, and
	/// any containing "tree" or "cactus" gets the woodcut icon. Other types get an empty sprite
	/// name.
	/// </summary>
	private string GetRemoveIcon(WestModel.VegetationType type) {
		var typeAsString = type.ToString().ToLower();
		
		if(typeAsString.Contains("rock")) {
			return "ui_icon_dynamite";
		}
		else if(typeAsString.Contains("tree") || typeAsString.Contains("cactus")) {
			return "ui_icon_woodcut";
		}
		
		return string.Empty;
	}
}
