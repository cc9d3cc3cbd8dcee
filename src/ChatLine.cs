/*
 * Fills one chat entry's labels, optionally hides its divider and tints notifications, and reports
 * the entry's height so a list can stack entries by the printed size of the message.
 */
using UnityEngine;

public class ChatLine : MonoBehaviour
{
    public UILabel Idenfitication;
    public UILabel Message;
    public UILabel Role;
    public UILabel TimeStamp;
    public UISprite Divider;
    public UIWidget Widget;
    public Color NotificationColor;
    public int HeightPadding;

    public void SetValues(string identification, string message, string role, string timestamp, bool divider, bool isNotification) 
    {
        Idenfitication.text = identification;
        Message.text = message;
        Role.text = role;
        TimeStamp.text = timestamp;

        if (!divider)
        {
            Divider.gameObject.SetActive(false);
        }

        if(isNotification)
        {
            Message.color = NotificationColor;
        }
    }

    /// <summary>
    /// Fixed padding plus the message label's printed height, truncated to an int; e.g. padding 10
    /// and a message 42.7 units tall give 52.
    /// </summary>
    public int GetHeight() {
        return HeightPadding + (int)Message.printedSize.y;
    }
}
