/*
 * Shows a scrolling credits popup. Start fills names with credit lines and leaves the popup
 * closed. OnOpen creates one label per line, stacked downward from a start marker. Update scrolls
 * the view each frame and closes the popup once the whole list has gone by. OnClose destroys the
 * labels and moves the scroll view back to its starting position. Labels are created on each open
 * and destroyed on each close, so every showing begins with a fresh, unscrolled list. Titles use
 * their own prefab and are always localized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Popup whose content comes only from names; while it is open, labels holds one label per entry of
/// names, in the same order.
/// </summary>
public class Credits : PopupController
{
    public Clickable clickableCancel;
    public Clickable clickableBG;

    public GameObject namesContainer;
    public GameObject prefab;
    public GameObject prefabTitle;
    /// <summary>
    /// Only its localPosition is read: the first line sits exactly there and each later line sits
    /// lineHeight units lower.
    /// </summary>
    public GameObject scrollStartPosition;
    /// <summary>
    /// Public, but Start replaces it with a new list, so any entries set before Start are
    /// discarded.
    /// </summary>
    public List<CreditLineText> names;

    /// <summary>
    /// Vertical spacing between lines, in the container's local units. IsCreditsDone also uses it
    /// to work out how far the content extends.
    /// </summary>
    public int lineHeight;

    /// <summary>
    /// Labels created by CreateNames. This is null until the first open, and ClearNames empties it
    /// on close.
    /// </summary>
    protected List<UILabel> labels;

    protected override void Start()
    {
        base.Start();
        // The cancel button and the background both call OnCloseClick, so clicking either one ends
        // the credits early.
        SetEventHandler(clickableCancel, new GUIEventHandler(OnCloseClick));
        SetEventHandler(clickableBG, new GUIEventHandler(OnCloseClick));

        // Without a GameManager the list stays empty, so the popup opens with no labels and
        // IsCreditsDone only waits for one view height to scroll by.
        names = new List<CreditLineText>();
        if (GameManager.instance != null) {
            names.Add(new CreditLineText{Text="LOC_CREDITS_NAME", LineType=CreditLineType.Title});
            // The version number goes in as Param, which CreateNames passes to
            // LocalizationManager.GetText together with the key.
            names.Add(new CreditLineText{Text="LOC_CREDITS_VERSION", LineType=CreditLineType.NormalLocalized, Param=BuildConfigurationManager.Instance.VersionNumber});
            // The hashed player id line is added only when the tutorial step is not -1, and it is
            // shown as literal text.
            if (GameManager.instance.playerModel.GetTutorialStep() != -1) {
                names.Add(new CreditLineText{Text=GameManager.instance.playerModel.HashedId, LineType=CreditLineType.Normal});
            }
            // Empty Normal lines are spacer rows: they show no text but still take one lineHeight
            // slot and count toward the scroll length.
            names.Add(new CreditLineText{Text="", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="LOC_CREDITS_POSSE", LineType=CreditLineType.Title});
            names.Add(new CreditLineText{Text="Anders \"Iron Spur\" Holmwick", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Lukas \"Quickdraw\" Holmwick", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Dirk \"Big Hat\" Verhoen", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Anna-Lisa \"Red Bridle\" Kessel", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Carla \"The Shovel\" Ortner", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Pekka \"Dusty Trail\" Rantala", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Olli \"Rook\" Lindqvist", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Ville \"Cold Iron\" Mattila", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Kari \"The Ferret\" Marrow", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Lauri \"Toad\" Salmela", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Erkki \"Drifter\" Nyholm", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Liisa \"Wild Mare\" Peltola", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Antti \"Tumbleweed\" Vehkala", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Sanna Ruohola", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Aleksi \"Gopher\" Honkala", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Petri \"Hair-Trigger\" Tammisto", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Kirsi Vaaranen", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Declan Harlow", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Jussi \"Polite Pete\" Karvonen", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Harri \"Rough\" Lampela", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Joost \"Ambush\" van Dorrel", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Markus \"Greenhorn\" Saarikko", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Tuomas \"el Bandido\" Rautio", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Jari \"Long Odds\" Kivelä", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Petra \"Mayhem\" Novak Dekker", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Gordon \"Grimy\" Ashcombe", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Risto \"Ace High\" Vainio", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Seppo \"The Fence\" Korpela", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="LOC_CREDITS_SIDEKICKS", LineType=CreditLineType.Title});
            names.Add(new CreditLineText{Text="Niko \"Echo\" Halme", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Emil \"Prime Tex\" Holmwick", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Laura \"Your Bad Dream\" Whitcombe", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Dieter \"Numbskull\" Kreuzer", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Ida Lindholm", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Oliver \"the Rascal\" Penwick", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Lucien \"Gun Hand\" Morvan", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Karim \"Sans-Foi\" Castellane", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Maria \"Sharp Eye\" Sjöberg", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Veikko Stoneford", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Tapio \"Fortune\" Järvelä", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Arto Leppänen", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Ilkka \"Smooth Barrel\" Birchvale", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Raimo \"Shorttail\" Ojala", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Eino \"Racket\" Fenwright", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Douglas \"Tall Tex\" Brennan", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Joonas \"Quiet Hawk\" Rinne", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Kimmo Hakola", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Hannu \"Tex Slayer\" Kuusela", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Matti \"Parson\" Lahtela", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Noora \"The Fiend\" Heikura", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="LOC_CREDITS_SPECIAL_THANKS", LineType=CreditLineType.Title});
            names.Add(new CreditLineText{Text="Victor Hallam", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Luna Estrella", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="Pasi Nieminen", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="LOC_CREDITS_BABIES", LineType=CreditLineType.Title});
            names.Add(new CreditLineText{Text="\"Little Tyke\" Birchvale", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="\"Sprout\" Stoneford", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="\"Small Fry\" Marrow", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="\"Little Tyke\" Fenwright", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="\"Sprout\" Castellane", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="\"Giggles\" van Dorrel", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="\"The Offspring of\" Holmwick", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="", LineType=CreditLineType.Normal});
            names.Add(new CreditLineText{Text="LOC_CREDITS_COPYRIGHT1", LineType=CreditLineType.Title});
            names.Add(new CreditLineText{Text="LOC_CREDITS_COPYRIGHT2", LineType=CreditLineType.Title});
            names.Add(new CreditLineText{Text="LOC_CREDITS_COPYRIGHT3", LineType=CreditLineType.Title});
            names.Add(new CreditLineText{Text="LOC_CREDITS_COPYRIGHT4", LineType=CreditLineType.Title});
            names.Add(new CreditLineText{Text="", LineType=CreditLineType.Normal});
            // NormalLocalized lines use the normal prefab but still go through
            // LocalizationManager.GetText, here with a null Param.
            names.Add(new CreditLineText{Text="LOC_CREDITS_COPYRIGHT_FB1", LineType=CreditLineType.NormalLocalized});
            names.Add(new CreditLineText{Text="LOC_CREDITS_COPYRIGHT_FB2", LineType=CreditLineType.NormalLocalized});
        }
        // Leaves the popup closed once the list is built, so labels appear only on a later open.
        Close(false);
    }

    protected override void OnOpen()
    {
        // Builds the labels fresh on every open, because OnClose destroyed the previous set.
        CreateNames(names);
    }

    /// <summary>
    /// Destroys each label's GameObject and empties the list. Null entries, such as objects already
    /// destroyed, are skipped. Calling it before the first open does nothing because labels is
    /// still null.
    /// </summary>
    public void ClearNames()
    {
        if (labels != null) {
            for (int i = 0; i < labels.Count; i++) {
                UILabel label = labels[i];
                if (label != null) {
                    UnityEngine.Object.Destroy(label.gameObject);
                }
            }
            labels.Clear();
        }
    }

    protected override void OnClose()
    {
        // Labels are cleared before the scroll position is reset, so the reset runs on an empty
        // container.
        if (namesContainer != null) {
            UIScrollView view = namesContainer.GetComponent<UIScrollView>();
            ClearNames();
            // ResetScrollViewPosition accepts a null view, so a container without a UIScrollView
            // only loses its labels.
            ResetScrollViewPosition(view);
        }
    }

    public void OnCloseClick(GUIEventTarget eventTarget, string eventType)
    {
        // Calls Close with its default argument, unlike Start, which passes false.
        Close();
    }

    void Update()
    {
        // Moves the content one unit per rendered frame, so scroll speed follows the frame rate:
        // at 60 fps the content moves 60 units a second.
        UIScrollView view = namesContainer.GetComponent<UIScrollView>();
        view.MoveRelative(new Vector3(0f, 1f, 0f));
        // Checked every frame, so the popup closes itself on the first frame the panel passes the
        // end point.
        if (IsCreditsDone(view)) {
            Close();
        }
    }

    void CreateNames(List<CreditLineText> names)
    {
        // A new list replaces the old one, so ClearNames has to run first; otherwise the old label
        // objects stay in the scene with nothing tracking them.
        labels = new List<UILabel>();
        for (int i = 0; i < names.Count; i++)
        {
            CreditLineText text = names[i];
            GameObject obj;
            // Title lines use prefabTitle; Normal and NormalLocalized lines both use prefab.
            if (text.LineType == CreditLineType.Title) {
                obj = Helpers.InstantiateToParent(prefabTitle, namesContainer);
            } else {
                obj = Helpers.InstantiateToParent(prefab, namesContainer);
            }

            Vector3 pos = scrollStartPosition.transform.localPosition;
            // Line i sits i * lineHeight below the start marker. For example, start y 200 with
            // lineHeight 30 puts i = 3 at y 110. Position depends only on the index, so spacer
            // rows take a full slot.
            pos.y -= i * lineHeight;
            obj.transform.localPosition = pos;

            // Both prefabs are expected to carry a UILabel, and the label rather than the
            // GameObject is what gets stored.
            UILabel label = obj.GetComponent<UILabel>();
            // Only Normal lines are shown word for word; every other line type is localized with
            // its Param.
            if (text.LineType == CreditLineType.Title || text.LineType == CreditLineType.NormalLocalized) {
                label.text = LocalizationManager.GetText(text.Text, text.Param);
            } else {
                label.text = text.Text;
            }
            labels.Add(label);
        }
    }

    void ResetScrollViewPosition(UIScrollView view)
    {
        if (view != null) {
            // Only the panel's y is set back to zero; its x and z are kept. clipOffset is zeroed
            // alongside it, undoing the scrolling from MoveRelative, and then ResetPosition is
            // called on the scroll view.
            view.panel.transform.localPosition = new Vector3(view.panel.transform.localPosition.x, 0f, view.panel.transform.localPosition.z);
            view.panel.clipOffset = new Vector2(0f, 0f);
            view.ResetPosition();
        }
    }

    /// <summary>
    /// The end point is the height of all lines plus the visible view height, so the list must
    /// travel its own length plus one view. For example, 75 lines at lineHeight 30 in a 600-high
    /// view gives 2250 + 600 = 2850. Because the test is strictly greater, the popup closes at
    /// 2851, about 47.5 s at 60 fps.
    /// </summary>
    bool IsCreditsDone(UIScrollView view)
    {
        if (view.panel.transform.localPosition.y > (lineHeight * names.Count) + view.panel.GetViewSize().y) {
            return true;
        }
        return false;
    }
}

/// <summary>
/// Plain data for one credit line. Text is a localization key for Title and NormalLocalized lines
/// and literal text for Normal lines. Param is passed to GetText and may be null.
/// </summary>
public class CreditLineText
{
    public string Text;
    public CreditLineType LineType;
    public string Param;
}
