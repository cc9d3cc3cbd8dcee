/*
 * Base for posse windows: each redraws through Refresh and holds the PosseManagement passed to
 * SetManagement.
 */
using UnityEngine;

public abstract class PosseWindow : MonoBehaviour
{
    public abstract void Refresh();

    public PosseManagement PosseManagement
    {
        get;
        protected set;
    }

    public void SetManagement(PosseManagement posseManagement)
    {
        PosseManagement = posseManagement;
    }
}
