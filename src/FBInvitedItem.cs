/*
 * SetValues stores the hash id as ID and writes name, level and score into the labels; it leaves
 * photo untouched.
 */
using UnityEngine;

public class FBInvitedItem : MonoBehaviour
{
    public UILabel Name;
    public UILabel Level;
    public UILabel Score;

    public string ID
    {
        get;
        protected set;
    }

    public UITexture photo; 

    public void SetValues(string hashId, string name, string level, string score)
    {
        this.ID = hashId;
        
        this.Name.text = name;
        this.Level.text = level;
        this.Score.text = score;
    }
}
