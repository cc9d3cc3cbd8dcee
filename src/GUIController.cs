/*
 * Base for popups and menus. It tracks open and fading state, fades every child UIPanel's alpha in
 * or out with a coroutine, registers itself with the game manager while open, and counts itself as
 * a tutorial overlay. Subclasses get hooks in a fixed order: OnOpen runs before the object is
 * activated and OnOpenComplete at the end of Open, while OnClose runs first in Close and
 * OnCloseComplete once the state is cleared. Subclasses usually call Close(false) at the end of
 * Start so they begin hidden.
 */
using UnityEngine;
using System.Collections;

public class GUIController : MonoBehaviour
{
    public delegate void PopupClosed();
    public event PopupClosed OnClosed;

    public bool fading { get; protected set; }
    /// <summary>
    /// Active is false during any fade, which GUIEventTarget uses to ignore clicks while a popup
    /// animates.
    /// </summary>
    public bool Active { get { return this.isOpen && !this.fading; } }
    public bool isOpen { get; protected set; }

    protected float alpha;
    protected UIPanel[] panels;
    protected GUIEventHandler onFadeHandler;
    protected GUIController parent;
    /// <summary>
    /// Records whether this instance raised the tutorial overlay count, so that Close lowers it
    /// only by what was added.
    /// </summary>
    private bool overlayCounted;

    /// <summary>
    /// Ignored while the popup is open or fading. A fade speed of 5 takes alpha from 0 to 1 in
    /// about 0.2 seconds.
    /// </summary>
    public virtual void Open(bool playDefaultSound = true, GUIController parent = null, bool fade = true)
    {
        if (this.fading || this.isOpen)
            return;

        GameManager.instance.AddOpenMenu(this);

        this.isOpen = true;
        this.parent = parent;
        this.OnOpen();
        this.gameObject.SetActive(true);
        if (fade)
        {
            this.alpha = 0.0f;
            this.StartCoroutine(this.Fade(5f));
        }
        else
        {
            this.alpha = 1.0f;
            this.UpdatePanelsAlpha();
        }

        GameManager.instance.SetUIResolution();

        if(AudioManager.instance != null && playDefaultSound)
            AudioManager.PlayEffect(AudioManager.instance.AdditionalInfoAppear);

        if (TutorialLogic.instance != null)
        {
            TutorialLogic.instance.UIOverlays++;
            this.overlayCounted = true;
        }

        this.OnOpenComplete();
    }

    /// <summary>
    /// A popup disabled mid-fade is force-closed, so it isn't left half-faded with fading stuck at
    /// true.
    /// </summary>
    public void OnDisable()
    {
        if (this.fading)
            ForceClose();
    }

    private void UpdatePanelsAlpha()
    {
        for (int i = 0; i < this.panels.Length; i++)
        {
            UIPanel panel = this.panels[i];
            panel.alpha = alpha;
        }
    }

    public void HideIfOpen()
    {
        if (this.isOpen)
        {
            this.alpha = 0.0f;
            this.UpdatePanelsAlpha();
        }
    }

    public void ShowIfOpen()
    {
        if (this.isOpen)
        {
            this.alpha = 1.0f;
            this.UpdatePanelsAlpha();
        }
    }

    /// <summary>
    /// Returns early while fading, so a Close during the fade-in is ignored. isOpen turns false at
    /// once even though the fade-out continues. Only a non-fading close deactivates the object
    /// here; otherwise Fade does it when alpha reaches 0.
    /// </summary>
    public virtual void Close(bool playDefaultSound = true, GUIEventHandler closeHandler = null, bool fade = true)
    {
        if (this.fading || !this.gameObject.activeSelf)
            return;

        this.OnClose();
        this.onFadeHandler = closeHandler;
        this.StopAllCoroutines();
        if (fade)
            this.StartCoroutine(this.Fade(-5f));

        if (AudioManager.instance != null && playDefaultSound)
            AudioManager.PlayEffect(AudioManager.instance.AdditionalInfoDisappear);

        if (TutorialLogic.instance != null && this.overlayCounted)
            TutorialLogic.instance.UIOverlays--;
        this.overlayCounted = false;

        this.isOpen = false;
        this.OnCloseComplete();

        if (GameManager.instance != null)
            GameManager.instance.RemoveOpenMenu(this);

        if (OnClosed != null)
        {
            Debug.Log("GUI controller close");
            OnClosed();
        }

        if (!fade)
            this.gameObject.SetActive(false);
    }


    /// <summary>
    /// Skips the fade, the sound, the overlay count and the OnClosed event, and hides and
    /// deactivates the object at once.
    /// </summary>
    public void ForceClose()
    {
        this.fading = false;
        this.OnClose();
        this.HideIfOpen();
        StopAllCoroutines();
        this.gameObject.SetActive(false);
        this.isOpen = false;
        this.OnCloseComplete();

        if (GameManager.instance != null)
            GameManager.instance.RemoveOpenMenu(this);
    }

    /// <summary>
    /// Closes this controller, then each parent in turn up the chain that was passed to Open.
    /// </summary>
    public void CloseAll()
    {
        Close();
        if (this.parent != null)
            this.parent.CloseAll();
    }

    protected virtual void OnOpen()
    {
    }

    protected virtual void OnClose()
    {
    }

    protected virtual void OnOpenComplete()
    {
    }

    protected virtual void OnCloseComplete()
    {
    }

    /// <summary>
    /// Fills panels, including inactive children, which UpdatePanelsAlpha relies on.
    /// </summary>
    protected virtual void Start()
    {
        this.isOpen = true;
        this.panels = this.GetComponentsInChildren<UIPanel>(true);
    }

    protected void SetEventHandler(GUIEventTarget target, GUIEventHandler handler)
    {
        if (target != null)
            target.SetEventHandler(handler, this);
    }

    /// <summary>
    /// Panels are updated before the endpoint check, so the final alpha of 0 or 1 is applied before
    /// the loop stops, and Clamp01 makes those exact comparisons reachable. After a fade-out the
    /// object is deactivated, then the stored close handler runs once with null arguments.
    /// </summary>
    protected IEnumerator Fade(float speed)
    {
        this.fading = true;
        bool updatingAlpha = true;
        while (updatingAlpha)
        {
            this.UpdatePanelsAlpha();
            if (speed < 0 && alpha == 0)
                updatingAlpha = false;
            if (speed > 0 && alpha == 1)
                updatingAlpha = false;
            this.alpha = Mathf.Clamp01(this.alpha + speed * Time.deltaTime);
            yield return 0;
        }
        this.fading = false;
        if (speed < 0)
            this.gameObject.SetActive(false);
        if (this.onFadeHandler != null)
        {
            this.onFadeHandler(null, null);
            this.onFadeHandler = null;
        }
    }
}
