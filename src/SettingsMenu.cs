/*
 * A settings popup that binds each clickable control to a handler in Start and then closes itself,
 * so it stays hidden until something opens it. Opening runs RefreshItems, which rebuilds every
 * label and icon from the client settings, the current language and the Facebook and Game
 * Center/Google Play connection state. Most handlers change one of those sources and then call
 * RefreshItems again. Facebook login is asynchronous: OnFBConnect attaches two callbacks, and
 * whichever fires first detaches both and clears connectingFacebook.
 */
using System.Collections;
using UnityEngine;

public class SettingsMenu : PopupController
{
    /// <summary>
    /// settingsTab and linkDeviceTab are switched as a pair by OnSettingsClick and
    /// OnLinkDeviceClick, so only one of them is active after either click.
    /// </summary>
    public GameObject settingsTab;
    public GameObject linkDeviceTab;

    /// <summary>
    /// Start gives each of these targets one handler; clickableCancel and clickableBG both go to
    /// OnCloseClick.
    /// </summary>
    public GUIEventTarget clickableSettings, clickableLinkDevice, clickableCancel, clickableBG, clickableSoundToggle, clickableMusicToggle, clickableFBConnect, clickableGCConnect, clickableHelp,
        clickableCredits, clickableLanguage, clickableTwitter, clickableForum, clickableFacebook, ClickableGooglePlay, clicableGooglePlayAchievements;

    [SerializeField]
    private NewEventNotification helpNotification;
    public GameObject GooglePlayAchievements;
    public GameObject GooglePlayParent;
    public GameObject GameCenterParent;

    /// <summary>
    /// RefreshItems rewrites these labels and icons on every call; LanguageIcon takes its sprite
    /// name from the current language.
    /// </summary>
    public UILabel SoundLabel, MusicLabel, FBLabel, GCLabel, GooglePlayLabel;
    public UISprite SoundIcon, MusicIcon, GCIcon, LanguageIcon, GooglePlayIcon;
    public GameObject SoundOff, MusicOff;
    public Credits Credits;
    /// <summary>
    /// OnFaceBook can rewrite WestFacebookAppURL at runtime, so the stored value may differ from
    /// the one first assigned.
    /// </summary>
    public string WestFacebookURL, WestFacebookAppURL, WestTwitterURL, WestTwitterAppURL, WestForumURL;
    /// <summary>
    /// True from the Login call in OnFBConnect until the login-ready or cancel callback runs, or
    /// until the popup closes. While it is true, a second tap does not start another login.
    /// </summary>
    protected bool connectingFacebook;
    /// <summary>
    /// Set while the music toggle is in its 0.75 second cooldown; OnMusicToggle ignores taps while
    /// it is true.
    /// </summary>
    bool FastClickerPrevention;

    /// <summary>
    /// Binds all handlers first, then sets the connect labels and row visibility, and closes the
    /// popup last.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        SetEventHandler(clickableSettings, OnSettingsClick);
        SetEventHandler(clickableLinkDevice, OnLinkDeviceClick);
        SetEventHandler(clickableCancel, OnCloseClick);
        SetEventHandler(clickableBG, OnCloseClick);
        SetEventHandler(clickableSoundToggle, OnSoundToggle);
        SetEventHandler(clickableMusicToggle, OnMusicToggle);
        SetEventHandler(clickableFBConnect, OnFBConnect);
        SetEventHandler(clickableGCConnect, OnGCConnect);
        SetEventHandler(clickableHelp, OnHelp);
        SetEventHandler(clickableCredits, OnCredits);
        SetEventHandler(clickableLanguage, OnLanguage);
        SetEventHandler(clickableFacebook, OnFaceBook);
        SetEventHandler(clickableTwitter, OnTwitter);
        SetEventHandler(clickableForum, OnForum);
        SetEventHandler(ClickableGooglePlay, OnGooglePlay);
        SetEventHandler(clicableGooglePlayAchievements, OnShowAchievementsClick);

        GCLabel.text = LocalizationManager.GetText("LOC_SETTINGS_CONNECT_TO_GC");
        FBLabel.text = LocalizationManager.GetText("LOC_SETTINGS_CONNECT_TO_FB");
        // The Game Center row is always hidden and the Google Play row always shown, so only the
        // Google Play controls are reachable from this menu.
        GameCenterParent.gameObject.SetActive(false);
        GooglePlayParent.gameObject.SetActive(true);
        // Ends Start by closing the popup, so the menu stays hidden until something opens it.
        Close(false, null, true);
    }

    /// <summary>
    /// Opens the achievements view through NextActivity. The button for it is only active while
    /// gameCenterManager reports Authenticated.
    /// </summary>
    public void OnShowAchievementsClick(GUIEventTarget eventTarget, string eventType)
    {
          NextActivity.Instance.showAchievements();

    }


    public void OnSettingsClick(GUIEventTarget eventTarget, string eventType)
    {
        settingsTab.SetActive(true);
        linkDeviceTab.SetActive(false);
    }

    public void OnLinkDeviceClick(GUIEventTarget eventTarget, string eventType)
    {
        // When the economy flag is off, a HUD message shows for 4 seconds and both tabs keep their
        // current state.
        if (!GameManager.instance.gameEconomyData.XPlatformLinkEnabled) {
            TownManager.instance.townView.hud.SetNotificationText("Linking not available", 4f, true);
            return;
        }

        settingsTab.SetActive(false);
        linkDeviceTab.SetActive(true);
    }


    /// <summary>
    /// Passes the count straight to the help badge with no range check.
    /// </summary>
    public void SetHelpNotification(int amount)
    {
        helpNotification.SetAmount(amount);
    }

    protected override void OnOpen()
    {
        RefreshItems();
        // Hides the tutorial arrow while the menu is open; OnClose turns it back on.
        TutorialLogic.instance.ForceHideArrow = true;
        // Clears the music cooldown flag on every open, so a flag still set from the last visit
        // cannot lock the toggle.
        FastClickerPrevention = false;

    }


    protected override void OnClose()
    {
        // The arrow is only restored when a TutorialLogic instance exists; OnOpen uses the
        // instance without this check.
        if (TutorialLogic.instance != null)
        {
            TutorialLogic.instance.ForceHideArrow = false;
        }
        // Lets the next open start a fresh Facebook login even if the last one never reported
        // back. Callbacks attached by OnFBConnect stay attached until one of them fires.
        connectingFacebook = false;
    }

    /// <summary>
    /// Rebuilds all items so the labels pick up text in the new language.
    /// </summary>
    void OnLanguageChanged()
    {
        RefreshItems();
    }

    /// <summary>
    /// Derives the whole view from current state and keeps nothing between calls, so it can run
    /// after any change in any order.
    /// </summary>
    public void RefreshItems()
    {
        // The current language value is appended to a fixed sprite prefix, so each supported
        // language needs a sprite with the matching suffix.
        LanguageIcon.spriteName = "ui_icon_menu_settings_language_" + LocalizationManager.Instance.CurrentLanguage;

        ClientSettings settings = GameManager.instance.Settings;

        // The MusicOff and SoundOff overlays are shown exactly when the matching setting is off.
        if (settings.MusicOn)
        {
            MusicLabel.text = LocalizationManager.GetText("LOC_SETTINGS_MUSIC_ON");
            MusicOff.SetActive(false);
        }
        else
        {
            MusicLabel.text = LocalizationManager.GetText("LOC_SETTINGS_MUSIC_OFF");
            MusicOff.SetActive(true);
        }

        if (settings.SoundOn)
        {
            SoundLabel.text = LocalizationManager.GetText("LOC_SETTINGS_SOUND_ON");
            SoundOff.SetActive(false);
        }
        else
        {
            SoundLabel.text = LocalizationManager.GetText("LOC_SETTINGS_SOUND_OFF");
            SoundOff.SetActive(true);
        }

        // Only the connection state is checked here, so while a login is still pending the label
        // keeps its connect text.
        if (GameManager.instance.facebookManager.IsConnected())
        {
            FBLabel.text = LocalizationManager.GetText("LOC_SETTINGS_CONNECTED");
        }
        else
        {
            FBLabel.text = LocalizationManager.GetText("LOC_SETTINGS_CONNECT_TO_FB");
        }
        // The Authenticated flag drives both the Google Play label text and whether the
        // achievements button is shown.
        if (GameManager.instance.gameCenterManager.Authenticated)
        {
            GooglePlayLabel.text = LocalizationManager.GetText("LOC_SETTINGS_DISCONNECT_GOOGLEPLAY");
            GooglePlayAchievements.SetActive(true);;
        }
        else
        {
            GooglePlayLabel.text = LocalizationManager.GetText("LOC_SETTINGS_CONNECT_GOOGLEPLAY");
			GooglePlayAchievements.SetActive(false);;
        }
    }

    /// <summary>
    /// Refused with a 4-second notice while IPodPlaying is set. Unlike music, sound has no tap
    /// cooldown.
    /// </summary>
    public void OnSoundToggle(GUIEventTarget eventTarget, string eventType)
    {
        if (GameManager.instance.Settings.IPodPlaying)
        {
            TownManager.instance.townView.hud.SetNotification("LOC_USER_MUSIC_PLAYING", 4);
            return;
        }

        GameManager.instance.Settings.SoundOn = !GameManager.instance.Settings.SoundOn;
        RefreshItems();
    }

    public void OnMusicToggle(GUIEventTarget eventTarget, string eventType)
    {
        // The cooldown is checked before the IPodPlaying check, so taps during the cooldown show
        // no notice.
        if (FastClickerPrevention) return;
        if (GameManager.instance.Settings.IPodPlaying)
        {
            TownManager.instance.townView.hud.SetNotification("LOC_USER_MUSIC_PLAYING", 4);
            return;
        }

        // The flag is set before the setting flips, so every tap in the next 0.75 seconds is
        // dropped and the music setting cannot toggle back and forth.
        FastClickerPrevention = true;
        GameManager.instance.Settings.MusicOn = !GameManager.instance.Settings.MusicOn;
        RefreshItems();

        StartCoroutine(EnableAfterDelay(0.75f));

    }

    /// <summary>
    /// Runs on this component, waits for the given number of seconds and then reopens the music
    /// toggle.
    /// </summary>
    public IEnumerator EnableAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        FastClickerPrevention = false;
    }

    /// <summary>
    /// Three cases: if not connected and no login is pending, it starts a login; if connected, it
    /// logs out; if a login is pending, it does nothing.
    /// </summary>
    public void OnFBConnect(GUIEventTarget eventTarget, string eventType)
    {
        if (!GameManager.instance.facebookManager.IsConnected() && !connectingFacebook)
        {
            connectingFacebook = true;
            // The callbacks are attached before Login is called, so a result raised during that
            // call is still received.
            GameManager.instance.facebookManager.OnLoginReady += RefreshFriendsAndItems;
            GameManager.instance.facebookManager.OnLoginCancel += LoginCancelled;
            GameManager.instance.facebookManager.Login();
        }
        else if (GameManager.instance.facebookManager.IsConnected())
        {
            // Detaches the login-ready callback before logging out. The label shows the
            // disconnected text at once, without a full refresh.
            GameManager.instance.facebookManager.OnLoginReady -= RefreshFriendsAndItems;
            GameManager.instance.facebookManager.Logout();
            FBLabel.text = LocalizationManager.GetText("LOC_SETTINGS_DISCONNECTED");
        }
    }

    /// <summary>
    /// Runs once per successful login. It refreshes the view, asks GameManager for the friends
    /// high-score list, then detaches both callbacks so a later login does not fire them again.
    /// </summary>
    void RefreshFriendsAndItems()
    {
        RefreshItems();
        GameManager.instance.GetHighScoreFriendsList();
        GameManager.instance.facebookManager.OnLoginReady -= RefreshFriendsAndItems;
        GameManager.instance.facebookManager.OnLoginCancel -= LoginCancelled;
        connectingFacebook = false;
    }

    /// <summary>
    /// On cancel, detaches both callbacks and clears the pending flag, so the next tap can start a
    /// new login.
    /// </summary>
    void LoginCancelled()
    {
        GameManager.instance.facebookManager.OnLoginReady -= RefreshFriendsAndItems;
        GameManager.instance.facebookManager.OnLoginCancel -= LoginCancelled;
        connectingFacebook = false;
    }


    /// <summary>
    /// OpenSystemDefaultAchievementsUI returns whether it could open. Only a false result needs
    /// handling here, which is why the true branch is empty.
    /// </summary>
    public void OnGCConnect(GUIEventTarget eventTarget, string eventType)
    {


        if (GameManager.instance.gameCenterManager.OpenSystemDefaultAchievementsUI()) { }
        else
        {
            // notify user that he is not logged in to game center
            TownManager.instance.townView.hud.SetNotification("LOC_IOS_NOT_LOGGED_TO_GAME_CENTER", 4);
        }

    }


    public void OnGooglePlay(GUIEventTarget eventTarget, string eventType)
    {
        Debug.LogError("OnGooglePlay");
        Debug.LogError("Authenticated=" + GameManager.instance.gameCenterManager.Authenticated);
        // The connect coroutine from gameCenterManager runs on this MonoBehaviour. When it calls
        // back, the view is rebuilt to show the new Authenticated state.
        StartCoroutine(GameManager.instance.gameCenterManager.DoGooglePlayConnect(() =>
        {
           RefreshItems();

        }));
    }



    /// <summary>
    /// Opens the FAQ screen of the Helpshift component held by GameManager.
    /// </summary>
    public void OnHelp(GUIEventTarget eventTarget, string eventType)
    {
        GameManager.instance.Helpshift.ShowFAQs();
    }


    /// <summary>
    /// Opens the Credits popup with true as its argument.
    /// </summary>
    public void OnCredits(GUIEventTarget eventTarget, string eventType)
    {
        Credits.Open(true);
    }

    public void OnCloseClick(GUIEventTarget eventTarget, string eventType)
    {
        // Clears the Google Play login-in-progress flag whenever the popup is closed by the cancel
        // button or the background.
        GameManager.instance.gameCenterManager.GooglePlayLoggingInProcess = false;
        Close(true);
    }

    public void OnLanguage(GUIEventTarget eventTarget, string eventType)
    {
        var supportedLanguages = LocalizationManager.Instance.SupportedLanguages;
        // Moves to the next supported language and wraps at the end. With three languages and the
        // current one at index 2, (2 + 1) % 3 = 0 selects the first. If the current language is
        // not in the list, IndexOf returns -1 and index 0 is chosen.
        LocalizationManager.Instance.CurrentLanguage = supportedLanguages[(supportedLanguages.IndexOf(LocalizationManager.Instance.CurrentLanguage) + 1) % supportedLanguages.Count];
        RefreshItems();
        // After the view is refreshed, the chosen language is also written to the player model
        // through a command, so it is kept beyond this session.
        WestModel.SetLanguageCommand cmd = new WestModel.SetLanguageCommand(GameManager.instance.playerModel);
        cmd.Language = LocalizationManager.Instance.CurrentLanguage;
        GameManager.instance.modelManager.ExecuteCommand(cmd);
    }

    protected void OnFaceBook(GUIEventTarget eventTarget, string eventType)
    {
        // Uses the app URL when the device can open the Facebook app scheme, and the web URL
        // otherwise.
        if (GameManager.CanOpenURLScheme("fb://"))
        {
            //Workaround for android, didn't work on amazon

            if (WestFacebookAppURL != null && WestFacebookAppURL.StartsWith("fb://profile"))
            {
                // The field itself is rewritten, so the prefix swap happens only on the first tap
                // and later taps use the already changed value.
                WestFacebookAppURL = WestFacebookAppURL.Replace("fb://profile", "fb://page");
            }
            Application.OpenURL(WestFacebookAppURL);
        }
        else
        {
            Application.OpenURL(WestFacebookURL);
        }
    }
    protected void OnTwitter(GUIEventTarget eventTarget, string eventType)
    {
        // Same app-or-web choice as OnFaceBook, keyed on the Twitter scheme, with no rewriting of
        // the URL.
        if (GameManager.CanOpenURLScheme("twitter://"))
        {
            Application.OpenURL(WestTwitterAppURL);
        }
        else
        {
            Application.OpenURL(WestTwitterURL);
        }

    }
    protected void OnForum(GUIEventTarget eventTarget, string eventType)
    {
        // Always opens the forum URL in the browser, with no app check.
        Application.OpenURL(WestForumURL);
    }


    /// <summary>
    /// On resume (t is false), authentication is re-derived from whether NextActivity reports a
    /// non-empty user ID. Items are refreshed one frame later.
    /// </summary>
    protected IEnumerator OnApplicationPause(bool t)
    {
        if (!t)
        {
            GameManager.instance.gameCenterManager.SetAuthenticated(!string.IsNullOrEmpty(NextActivity.Instance.getUserID()));
            yield return null;
            RefreshItems();
        }
    }
}
