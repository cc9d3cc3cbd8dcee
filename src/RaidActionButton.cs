/*
 * Battle ability button that shows the ability's sprite, a remaining-count label and a selected
 * marker. Setting Type also retags the tutorial arrow and refreshes the sprite.
 */
using UnityEngine;
using WestModel;

public class RaidActionButton : MonoBehaviour 
{

    public UISprite actionSprite;
    public UILabel actionAmount;
    public UISprite ActionSelected;
    public TutorialArrowParent tutorialArrowParent;

    WestModel.BattleAbilityType type;

    public int ActionAmount { get; protected set; }

    public bool IsSelected { get; protected set; }

    public WestModel.BattleAbilityType Type
    {
        get { return type; }
        set
        {
            type = value;

            if (tutorialArrowParent != null)
            {
                // The tutorial id is the fixed prefix followed by the enum value's name.
                tutorialArrowParent.Id = "BattleAbility-" + type.ToString();
            }
            
            UpdateSprite();
        }
    }

    public void SetActionAmount(int amount)
    {
        actionAmount.text = amount.ToString();
        ActionAmount = amount;

        // Counts below one hide the label, though its text is still updated; for example 0 is
        // written as "0" and then hidden.
        if (ActionAmount < 1)
        {
            actionAmount.enabled = false;
        }
        else
        {
            actionAmount.enabled = true;
        }
    }

    public void SetSelected(bool selected)
    {
        ActionSelected.enabled = selected;
        IsSelected = selected;
    }

    void UpdateSprite()
    {
        actionSprite.spriteName = Helpers.GetAbilityBattleSpriteName(type);                        
    }
}
