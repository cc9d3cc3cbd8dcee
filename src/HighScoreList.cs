/*
 * Popup that shows three leaderboards (global, country and friends) as tabs of pooled
 * HighScoreLine rows inside one scroll view. Opening the popup or switching tabs goes through
 * ActivateTab, which updates the rank caches and then calls SetHighscoreList. A tab's rows are
 * built once from the GameManager score lists and reused until a highscore change clears them.
 * Before building, the local player's current score is merged into the list and the list is
 * sorted. Two persistent rank caches, a reference snapshot and a current one, drive the rank
 * movement arrows. The friends tab also loads profile pictures and offers the Facebook login.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HighScoreList : PopupController
{
	/// <summary>
	/// Tab indexes double as indexes into highScoreLines, linePool and the rank cache entries.
	/// </summary>
	const int TAB_GLOBAL = 0;
	const int TAB_LOCAL  = 1;
	const int TAB_FRIENDS = 2;
	
	public GUIEventTarget clickableDarken;
	public GUIEventTarget clickableClose;
	
	public GameObject highScoreLinePrefab;
	public GameObject highScoreContainer;
	
	public UILabel dots;

	public GameObject listStartPosition;
	public float lineHeight;
	
	public GameObject playerPosition;
	
	public GameObject facebookContainer;
	public GameObject facebookInviteContainer;
	
	public GUIEventTarget[] ClickableTab1;
	public GUIEventTarget[] ClickableTab2;
	public GUIEventTarget[] ClickableTab3;
	public GUIEventTarget clickableFBConnect;
	public GUIEventTarget clickableFBInvite;
	
	public UILabel FBLabel;
	
	public GameObject Tab1;
	public GameObject Tab2;
	public GameObject Tab3;	
	
	/// <summary>
	/// Row limits per tab; each pool holds one more row than its limit.
	/// </summary>
	public static int GLOBAL_ITEMS_COUNT = 50;
	public static int LOCAL_ITEMS_COUNT = 100;
	public static int FRIEND_ITEMS_COUNT = 100;

	public int CurrentIndex = 0;	

	/// <summary>
	/// Rows per tab. A null entry means the tab has not been built since it was last cleared.
	/// </summary>
	private List<HighScoreLine>[] highScoreLines;
	private ComponentPool<HighScoreLine>[] linePool;
	
	private bool playerAlreadyShown;

	/// <summary>
	/// Set while a Facebook login is in progress, so a second click does not start another one.
	/// </summary>
	private bool connectingFacebook = false;

	/// <summary>
	/// The reference cache is the older snapshot that arrows compare against. The current cache is
	/// the newest snapshot and is promoted to reference once it is old enough.
	/// </summary>
	private RankCache referenceRanksCache;
	private RankCache currentRanksCache;
	
	protected override void Start() 
	{
		base.Start();
		
		CurrentIndex = TAB_GLOBAL;
		
		SetEventHandler( clickableDarken, OnClickDarken );
		SetEventHandler( clickableClose, OnClickDarken );
		SetEventHandler( clickableFBInvite, OnFBInvite );
		
		this.playerAlreadyShown = false;
		
		highScoreLines = new List<HighScoreLine>[3];
		linePool = new ComponentPool<HighScoreLine>[3];
		
		for( int i = 0; i < ClickableTab1.Length; i++)
		{
			SetEventHandler( ClickableTab1[ i ], OnClickTab1 );
		}
		
		for( int i = 0; i < ClickableTab2.Length; i++)
		{
			SetEventHandler( ClickableTab2[ i ], OnClickTab2 );
		}

		for( int i = 0; i < ClickableTab3.Length; i++)
		{
			SetEventHandler( ClickableTab3[ i ], OnClickTab3 );

			SetEventHandler( clickableFBConnect, OnFBConnect );
		}

		if( GameManager.instance != null )
		{
			GameManager.instance.OnHighscoreChange += HandleOnHighscoreChange;
		}

		referenceRanksCache = RankCache.GetRanksCache( "reference-ranks" );
		currentRanksCache = RankCache.GetRanksCache( "current-ranks" );
		
		// The popup starts closed, and OnOpen builds the lists when it is shown.
		Close( false );
	}

	/// <summary>
	/// GameManager raises this with a tab index when that tab's scores change. The tab's rows go
	/// back to the pool, the caches are updated, and the current tab is rebuilt if the popup is
	/// visible.
	/// </summary>
	protected void HandleOnHighscoreChange (int index)
	{
		ClearHighscoreList(index);
		CheckRanksCacheState( index );

		if( this.gameObject.activeSelf == true )
		{
			ActivateTab( CurrentIndex );
		}
	}

	protected void OnDestroy()
	{
		if( GameManager.instance != null )
		{
			GameManager.instance.OnHighscoreChange -= HandleOnHighscoreChange;
		}

		if( GameManager.instance != null && GameManager.instance.facebookManager != null )
		{	
			GameManager.instance.facebookManager.OnLoginReady -= RefreshFriendsTab;
		}
	}
	    
    /// <summary>
    /// Cache state is updated before rows are built so the arrows compare against the right
    /// snapshot.
    /// </summary>
    protected void ActivateTab( int index )
    {        		
		CurrentIndex = index;

		CheckRanksCacheState( index );

        switch( index )
        {
        case HighScoreList.TAB_GLOBAL:
            Tab1.SetActive( true );
            Tab2.SetActive( false );
			Tab3.SetActive( false );			
            break;
        case HighScoreList.TAB_LOCAL:
            Tab1.SetActive( false );
            Tab2.SetActive( true );
			Tab3.SetActive( false );			
            break;
		case HighScoreList.TAB_FRIENDS:
			Tab1.SetActive( false );
			Tab2.SetActive( false );
			Tab3.SetActive( true );
			break;
        }
        
        SetHighscoreList( index );
    }
	
	protected void OnClickTab1( GUIEventTarget target, string eventType )
	{
		ActivateTab( HighScoreList.TAB_GLOBAL );
	}
	
	protected void OnClickTab2( GUIEventTarget target, string eventType )
	{                
		ActivateTab( HighScoreList.TAB_LOCAL );
    }
    
	protected void OnClickTab3( GUIEventTarget target, string eventType )
	{                
		ActivateTab( HighScoreList.TAB_FRIENDS );
    }
    
    /// <summary>
    /// Builds the tab's rows the first time it is shown. Otherwise, for the global and country tabs
    /// only, it recomputes the arrows against the reference ranks, which may have changed.
    /// Afterwards it shows only this tab's rows and enables scrolling only when they overflow the
    /// panel.
    /// </summary>
    public void SetHighscoreList( int index )
    {   
        UIScrollView scrollView = highScoreContainer.GetComponent<UIScrollView>();
        UIPanel scrollPanel = highScoreContainer.GetComponent<UIPanel>();
        
        if( highScoreLines[ index ] == null )
        {
			scrollView.ResetPosition();

            switch( index )
            {        
    			case HighScoreList.TAB_GLOBAL:            
    				BaseModel.HighScores highscoreGlobal = GameManager.instance.HighScores;
    				
    				createHighScoreLines(highscoreGlobal.Scores, GLOBAL_ITEMS_COUNT, false, index);
    				this.dots.enabled = false;
    				
				break;
    			case HighScoreList.TAB_LOCAL:
    				BaseModel.HighScores highscoreCountry = GameManager.instance.HighScoresCountry;	
    				
    				createHighScoreLines(highscoreCountry.Scores, HighScoreList.LOCAL_ITEMS_COUNT, false, index);
    				
    				
                    break;
				case HighScoreList.TAB_FRIENDS:                    
					BaseModel.HighScores highscoreFriends = GameManager.instance.HighScoresFriends;  
					// Reset here so createHighScoreLines can report whether the local player
					// appeared among the friends.
					this.playerAlreadyShown = false;

					createHighScoreLines(highscoreFriends.Scores, HighScoreList.FRIEND_ITEMS_COUNT, true, index);
					
					// If the player was not among them, their own row is appended below the list
					// with their global position, and the dots are shown.
					if(this.playerAlreadyShown == false)
					{
						addPlayerInfo( highScoreLines[ index ] );
					}

					break;
            }
        }
        else if( index != HighScoreList.TAB_FRIENDS )
		{
			// Friends rows never show rank arrows, so only the other tabs are refreshed here.
			List<HighScoreLine> lines = highScoreLines[ index ];
            Dictionary<string, int> cachedRanks = referenceRanksCache.GetRankEntry( index ).Ranks;
			
            for( int i = 0; i < ( ( lines == null )? 0 : lines.Count ); i++ )
			{
				SetPlayerDirection( lines[ i ], cachedRanks );			
			}
		}
		
		// The Facebook connect area is shown whenever Facebook is not connected, whichever tab is
		// active.
		facebookContainer.SetActive( GameManager.instance.facebookManager.IsConnected() == false );
		
		ActivateCurrentTabLines( index );
		
		scrollView.ResetPosition();
		
		//ACTIVE TAB IS STORED, WE GO TO CHECK IF HIGHSCORE NUMBER OF ITEMS ARE ENOUGH TO ENABLE SCROLL
		if(highScoreLines[ index ] != null && highScoreLines[ index ].Count * lineHeight < (scrollPanel.baseClipRegion.w - scrollPanel.clipSoftness.y))
		{
            // For example, 10 rows at lineHeight 60 need 600, which fits a clip height of 700
            // minus softness 20 (680), so dragging is turned off.
            scrollView.enabled = false;
		}
		else
        {
		    scrollView.enabled = true;
	    }    	
  	}
  	
	/// <summary>
	/// All tabs share highScoreContainer, so rows of the other tabs are deactivated rather than
	/// destroyed.
	/// </summary>
	private void ActivateCurrentTabLines( int index )
	{
		for( int i = 0; i < 3; i++ )
		{
			if( highScoreLines[ i ] != null )
			{
				for( int j = 0; j < highScoreLines[ i ].Count; j++ )
				{
					highScoreLines[ i ][ j ].gameObject.SetActive( i == index );
				}
			}
		}
	}

	/// <summary>
	/// Works on the GameManager's own score list, so merging the player in and sorting both change
	/// that shared list.
	/// </summary>
	private void createHighScoreLines( List<BaseModel.ScoreEntry> scores, int maxItems, bool showImages, int index )
	{
		if( linePool[ index ] == null )
		{
			// The extra slot is for the player row that addPlayerInfo may add to the friends tab.
			linePool[ index ] = new ComponentPool<HighScoreLine>( maxItems + 1, highScoreLinePrefab, highScoreContainer );
		}

		Dictionary<string, int> cachedRanks = referenceRanksCache.GetRankEntry( index ).Ranks;
		
		highScoreLines[ index ] = new List<HighScoreLine>();
		
		int rank = 1;

		WestModel.PlayerModel player = GameManager.instance.playerModel;
		BaseModel.ScoreEntry currentPlayer;

		// Merges the local player's current score before sorting, so their row reflects progress
		// not yet present in the downloaded scores.
		int newPosition = CheckPlayerPositionInScores( scores, player, out currentPlayer );
		UpdatePlayerScoreAndPosition( scores, player, currentPlayer, newPosition );

		SortScores( scores );

		// Drops the entry at position maxItems, for example the 51st of the global list. The loop
		// below shows at most maxItems rows either way.
		if( scores.Count > maxItems )
		{
			scores.RemoveAt( maxItems );
		}
		
		// Rank is the row's position after sorting, starting at 1, not the entry's server
		// position.
		for( int i = 0; i < Mathf.Min( scores.Count, maxItems ); i++ )
		{
			BaseModel.ScoreEntry entry = scores[ i ];
			
			GameObject obj = linePool[ index ].GetObject().gameObject;

			Vector3 position = listStartPosition.transform.localPosition;
			// Rows stack downward from the start marker: row i sits i × lineHeight below it.
			position.y -= i * this.lineHeight;
			obj.transform.localPosition = position;

			bool isCurrentPlayer = false;
			
			if( GameManager.instance.playerModel.HashedId == entry.HashedId )
			{
				isCurrentPlayer = true;
				this.playerAlreadyShown = true;
			}
			
			HighScoreLine hsLine = obj.GetComponent<HighScoreLine>();
			hsLine.SetValues( entry.Level, rank, entry.Score, entry.Nickname, entry.HashedId, this, false, isCurrentPlayer, false, showImages, entry.GroupName );
			
			if( index != HighScoreList.TAB_FRIENDS )
			{
				SetPlayerDirection( hsLine, cachedRanks );			
			}

			if (showImages)
			{					
				ResolveHighScorePicture(entry.HashedId, hsLine, entry.Socials);
			}
								
			highScoreLines[ index ].Add( hsLine );
			
			rank += 1;
		}
	}

	/// <summary>
	/// Scans the list once. current receives the entry with the player's id, and the result is the
	/// first index whose score is below the player's, or -1 if there is none. For example, scores
	/// 900, 700, 500 with a player score of 600 give 2.
	/// </summary>
	private int CheckPlayerPositionInScores( List<BaseModel.ScoreEntry> scores, WestModel.PlayerModel player, out BaseModel.ScoreEntry current )
	{
		int newIndex = -1;
		current = null;

		for( int i = 0; i < ( ( scores == null )? 0 : scores.Count ); i++ )
		{
			if( scores[ i ].HashedId == player.HashedId )
			{
				current = scores[ i ];
			}

			if( scores[ i ].Score < player.Score && newIndex < 0 )
			{
				newIndex = i;
			}
		}

        return newIndex;
	}

	/// <summary>
	/// An existing entry is updated in place. Otherwise the player is appended only if they beat at
	/// least one entry, and SortScores decides their final place.
	/// </summary>
	private void UpdatePlayerScoreAndPosition( List<BaseModel.ScoreEntry> scores, WestModel.PlayerModel player, BaseModel.ScoreEntry current, int newIndex )
	{
        if( current != null )
        {
			current.Level = player.Level;
			current.Score = player.Score;
		}
		else if( newIndex >= 0 )
		{
			string groupName = string.Empty;
			WestModel.PosseModel posse = player.GetPosseModelActuallyIn();
			if (posse != null)
			{
				groupName = posse.Name;
			}
			scores.Add( new BaseModel.ScoreEntry{ Score = player.Score,
				Level = player.Level, 
				Nickname = player.Name,
				HashedId = player.HashedId,
				Socials = GetSocials(),
				GroupName = groupName} );
		}
	}

	/// <summary>
	/// Orders by score descending, then level descending, then nickname ascending. For example, of
	/// two 500-point players at levels 12 and 9, the level 12 one is listed first.
	/// </summary>
	private void SortScores( List<BaseModel.ScoreEntry> scores )
	{
		scores.Sort( delegate( BaseModel.ScoreEntry x, BaseModel.ScoreEntry y )
		              {
						int scoreResult = x.Score.CompareTo( y.Score );

						if( scoreResult == 0 )
						{
							if( x.Level.CompareTo( y.Level ) == 0 )
							{
								return x.Nickname.CompareTo( y.Nickname ); 
							}

							return x.Level.CompareTo( y.Level ) * -1; 
						}

						return scoreResult * -1;
					});
	}
	
	/// <summary>
	/// The arrow difference is the cached rank minus the current row rank. With no cache, or with
	/// the id missing from it (KeyNotFoundException from the indexer), the row is marked as a new
	/// entry.
	/// </summary>
	private void SetPlayerDirection( HighScoreLine line, Dictionary<string, int> cachedRanks )
	{
		try
		{
			if( cachedRanks != null )
			{
				int cachedPosition = cachedRanks[ line.id ];		
				line.SetPlayerDirection( false, ( cachedPosition - line.RankAsNumber ) );
			}
			else
			{
				line.SetPlayerDirection( true, 0 );
			}
		}
		catch( KeyNotFoundException )
		{
			// user not found, it's a new entry
			line.SetPlayerDirection( true, 0 );
		}
	}
	
	/// <summary>
	/// Takes a row from the friends pool and places it just below the existing rows, highlighted as
	/// the current player. Its rank is the player's position in the global list, or 0 if they are
	/// not listed.
	/// </summary>
	private void addPlayerInfo(List<HighScoreLine> lines)
	{				
		this.dots.enabled = true;
		
		GameObject obj = linePool[ TAB_FRIENDS ].GetObject().gameObject;
		Vector3 playerPosition = listStartPosition.transform.localPosition;
		playerPosition.y -=  lines.Count * this.lineHeight;
		obj.transform.localPosition = playerPosition;
		
		HighScoreLine hsLine = obj.GetComponent<HighScoreLine>();
		WestModel.PlayerModel modelPlayer = GameManager.instance.playerModel;		
		string groupName = string.Empty;
		WestModel.PosseModel posse = GameManager.instance.playerModel.GetPosseModelActuallyIn();
		if (posse != null)
		{
			groupName = posse.Name;
		}
		
		hsLine.SetValues( modelPlayer.Level, GetPlayerPosition(), modelPlayer.Score, modelPlayer.Name, modelPlayer.HashedId, this, true, true, true, false, groupName);
		ResolveHighScorePicture(modelPlayer.HashedId, hsLine, GetSocials());
						
		lines.Add( hsLine );
	}

	/// <summary>
	/// Builds the player's prefixed social ids: the Game Center user id when one exists, and the
	/// Facebook user id when connected.
	/// </summary>
	private List<string> GetSocials()
	{
		List<string> socials = new List<string>();
		
		string userId = GameManager.instance.gameCenterManager.getUserId();
		if (!string.IsNullOrEmpty(userId))
		{
			socials.Add("GP_" + userId);
		}
		
		if (GameManager.instance.facebookManager.IsConnected())
		{
			socials.Add("FB_" + Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
		}
		
		return socials;
	}
			
	/// <summary>
	/// Score lists that are still null after being requested are replaced with empty ones, so the
	/// tabs can render while data arrives.
	/// </summary>
	protected override void OnOpen()
	{
		this.gameObject.SetActive( true );
		
		GameManager gm = GameManager.instance;
		this.facebookInviteContainer.SetActive( gm.gameEconomyData.FBInviteEnabled );
		
		//If there is no highscore ready, we request the info and present empty highscore while data is received.
		if ( gm.HighScores == null )
		{
			gm.GetHighScoreList();
			
			if ( gm.HighScores == null )
			{	
				gm.HighScores = new BaseModel.HighScores();
			}
		}
		
		if ( gm.HighScoresCountry == null )
		{	
			gm.GetHighScoreCountryList();
			
			if ( gm.HighScoresCountry == null )
			{
				gm.HighScoresCountry = new BaseModel.HighScores();
			}
		}		
		
		if ( gm.HighScoresFriends == null )
		{	
			gm.GetHighScoreFriendsList();
			
			if ( gm.HighScoresFriends == null )
			{	
				gm.HighScoresFriends = new BaseModel.HighScores();
			}
		}

		// An inviter who has not yet been rewarded switches the button text to the claim prompt.
		if( gm.playerModel.Inviter != null && gm.playerModel.Inviter.Rewarded == false )
		{
			FBLabel.text = LocalizationManager.GetText( "LOC_INVITE_REWARD_CLAIM" );
		}
		else
		{
			FBLabel.text = LocalizationManager.GetText( "LOC_INVITE_FRIENDS_BTN" );
		}

		ActivateTab( CurrentIndex );
	}

	/// <summary>
	/// Uses the same label choice as OnOpen.
	/// </summary>
	public void RefreshInviteButton()
	{
		if( GameManager.instance.playerModel.Inviter != null && GameManager.instance.playerModel.Inviter.Rewarded == false )
		{
			FBLabel.text = LocalizationManager.GetText( "LOC_INVITE_REWARD_CLAIM" );
		}
		else
		{
			FBLabel.text = LocalizationManager.GetText( "LOC_INVITE_FRIENDS_BTN" );
		}

	}	
	
	/// <summary>
	/// Returns the server Position of the player's entry in the global list, or 0 when the player
	/// is not listed.
	/// </summary>
	public int GetPlayerPosition()
	{
		BaseModel.HighScores scores = GameManager.instance.HighScores;
		for ( int i = 0; i < scores.Scores.Count; i++ )
		{
			BaseModel.ScoreEntry entry = scores.Scores[i];
			
			if ( entry.HashedId == GameManager.instance.playerModel.HashedId )
			{
				return entry.Position;				
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Returns the rows to the tab's pool and nulls the list, which makes SetHighscoreList rebuild
	/// the tab next time.
	/// </summary>
	public void ClearHighscoreList(int index)
	{
		if(highScoreLines[index] != null)
		{	
			for( int i = 0; i < highScoreLines[ index ].Count; i++ )
			{
				HighScoreLine hsLine = highScoreLines[ index ][ i ];
				linePool[ index ].PutObject( hsLine );
			}

			highScoreLines[ index ].Clear();
			
			highScoreLines[index] = null;
		}	
	}
	
	/// <summary>
	/// Only friends rows can show an invite button, so only they are searched.
	/// </summary>
	public void OnInviteFailed( string hashedId )
	{
		if( highScoreLines[ TAB_FRIENDS ] != null )
		{
			for( int i = 0; i < highScoreLines[ TAB_FRIENDS ].Count; i++ )
			{
				HighScoreLine highScoreLine = highScoreLines[ TAB_FRIENDS ][ i ];
				
				if( highScoreLine.id == hashedId )
				{
					highScoreLine.OnInviteFailed();
				}
			}
		}
	}
		
	protected override void OnClose()
	{
		this.connectingFacebook = false;
	}		
	
	protected void OnClickDarken( GUIEventTarget target, string eventType )
	{
		Close();
	}
	
	/// <summary>
	/// Photos start hidden and appear only when a picture callback arrives. The player's own
	/// picture comes from Facebook when connected. For other players, the first FB_ id requests an
	/// image and ends the search, while GC_ ids request a Game Center picture and the search
	/// continues.
	/// </summary>
	private void ResolveHighScorePicture (string hashedId, HighScoreLine highScoreLine, List<string> socials)
	{
		highScoreLine.photo.mainTexture = null;
		highScoreLine.photo.gameObject.SetActive(false);
		
		if (hashedId == GameManager.instance.playerModel.HashedId)
		{											
			if (GameManager.instance.facebookManager.IsConnected())
			{
				GameManager.instance.facebookManager.GetOwnProfileImageAuto(hashedId, SetPictureFB);
			}
		}
		else
		{
			for (int i = 0; i < ( ( socials == null )? 0 : socials.Count ); i++)
			{
				string id = socials[i];
				DrillLog.Log ("id='" + id + "'");
				if (id.IndexOf("FB_") >= 0)
				{
					GameManager.instance.facebookManager.GetProfileImageAuto(hashedId, id.Substring(id.IndexOf("FB_") + "FB_".Length), SetPictureFB);
					break;
				}
				else if (id.IndexOf("GC_") >= 0)
				{
					GameManager.instance.gameCenterManager.GetProfilePicture(hashedId, id.Substring(id.IndexOf("GC_") + "GC_".Length), SetPicture);					
				}
			}
		}
	}
	
	/// <summary>
	/// Coroutine started by SetPictureFB. On success it applies the texture to every friends row
	/// with that id; on error the photo stays hidden.
	/// </summary>
	public IEnumerator DownLoadPicture(string id, string url)
	{
		WWW www = new WWW( url );		
		yield return www;		
		
		if ( string.IsNullOrEmpty( www.error ) )
		{
			for( int i = 0; i < ( ( highScoreLines[ TAB_FRIENDS ] == null )? 0 : highScoreLines[ TAB_FRIENDS ].Count ); i++ )
			{
				if( highScoreLines[ TAB_FRIENDS ][ i ] != null && highScoreLines[ TAB_FRIENDS ][ i ].id == id )
				{
					highScoreLines[ TAB_FRIENDS ][ i ].photo.gameObject.SetActive( true );
					highScoreLines[ TAB_FRIENDS ][ i ].photo.mainTexture = www.texture;
				}
			}
		}
	}
		
	private void SetPictureFB( string id, string url )
	{
		StartCoroutine( DownLoadPicture( id, url ) );
	}
	
	/// <summary>
	/// Game Center callback; a null texture leaves the photo hidden.
	/// </summary>
	private void SetPicture( string id, Texture2D pictureTexture )
	{
		for( int i = 0; i < ( ( this.highScoreLines[ TAB_FRIENDS ] == null )? 0 : highScoreLines[ TAB_FRIENDS ].Count ); i++ )
		{
			if( this.highScoreLines[ TAB_FRIENDS ][ i ] != null && highScoreLines[ TAB_FRIENDS ][ i ].id == id && pictureTexture != null )
			{
				highScoreLines[ TAB_FRIENDS ][ i ].photo.gameObject.SetActive( true );
				highScoreLines[ TAB_FRIENDS ][ i ].photo.mainTexture = pictureTexture;
			}
		}
	}

	/// <summary>
	/// Both handlers subscribed here remove both subscriptions when either one runs, so each login
	/// attempt leaves nothing attached.
	/// </summary>
	public void OnFBConnect( GUIEventTarget eventTarget, string eventType )
	{
		if( GameManager.instance.facebookManager.IsConnected() == false && connectingFacebook == false )
		{		
			this.connectingFacebook = true;

			GameManager.instance.facebookManager.OnLoginReady += RefreshFriendsTab;
			GameManager.instance.facebookManager.OnLoginCancel += LoginCancelled;
			GameManager.instance.facebookManager.Login();
		}
	}
	
	public void OnFBInvite( GUIEventTarget eventTarget, string eventType )
	{
		TownManager.instance.townView.hud.FBInviteDialog.Open();
	}

	/// <summary>
	/// After login the Facebook prompt is hidden and the friends list is requested again.
	/// </summary>
	private void RefreshFriendsTab()
	{
		facebookContainer.SetActive( false );
		GameManager.instance.GetHighScoreFriendsList();
		
		GameManager.instance.facebookManager.OnLoginReady -= RefreshFriendsTab;
		GameManager.instance.facebookManager.OnLoginCancel -= LoginCancelled;

		this.connectingFacebook = false;
	}

	private void LoginCancelled()
	{
		GameManager.instance.facebookManager.OnLoginReady -= RefreshFriendsTab;
		GameManager.instance.facebookManager.OnLoginCancel -= LoginCancelled;
		
		this.connectingFacebook = false;
	}

	/// <summary>
	/// On a tab's first use, this stores an empty reference snapshot, so every row shows as new,
	/// and records the current ranks. Later, once the current snapshot's age reaches
	/// RankCacheRefreshTime, it becomes the reference and a fresh current snapshot is built. Empty
	/// score lists leave both snapshots unchanged.
	/// </summary>
	private void CheckRanksCacheState( int tabIndex )
	{
		RankCacheEntry tabCachedEntry = currentRanksCache.GetRankEntry( tabIndex );
		RankCacheEntry tabEntry = referenceRanksCache.GetRankEntry( tabIndex );

		if( tabEntry.Ranks == null )
		{
			tabEntry.Updated = GameManager.instance.playerModel.TimeStamp;
			tabEntry.Ranks = new Dictionary<string, int>();

			referenceRanksCache.SetRankEntry( tabIndex, tabEntry );
			referenceRanksCache.Save();
			
			List<BaseModel.ScoreEntry> scores = GetScoresByIndex( tabIndex );
			if( scores != null && scores.Count > 0 )
			{
				RankCacheEntry entry = CreateRankCacheEntry( GameManager.instance.playerModel.TimeStamp, scores ); 
				
				currentRanksCache.SetRankEntry( tabIndex, entry );
				currentRanksCache.Save();
			}

			return;
		}

		// The timestamp difference is divided by 1000 before the comparison; for example, a
		// difference of 90000 gives 90.
		long currets = ( GameManager.instance.playerModel.TimeStamp - tabCachedEntry.Updated ) / 1000;

		int configuredTimeOut = GameManager.instance.gameEconomyData.RankCacheRefreshTime;
		if( currets >= configuredTimeOut )
		{
			List<BaseModel.ScoreEntry> scores = GetScoresByIndex( tabIndex );
			if( scores != null && scores.Count > 0 )
			{
				tabEntry = tabCachedEntry;

				referenceRanksCache.SetRankEntry( tabIndex, tabEntry );
				referenceRanksCache.Save();

				RankCacheEntry entry = CreateRankCacheEntry( GameManager.instance.playerModel.TimeStamp, scores ); 
				
				currentRanksCache.SetRankEntry( tabIndex, entry );
				currentRanksCache.Save();
			}
		}
	}

	/// <summary>
	/// An unknown index or missing data yields an empty list, which the cache code treats as
	/// nothing to record.
	/// </summary>
	private List<BaseModel.ScoreEntry> GetScoresByIndex( int index )
	{
		if( index == HighScoreList.TAB_GLOBAL && GameManager.instance.HighScores != null )
		{
			return GameManager.instance.HighScores.Scores;
		}

		if( index == HighScoreList.TAB_LOCAL && GameManager.instance.HighScoresCountry != null )
		{
			return GameManager.instance.HighScoresCountry.Scores;
		}

		if( index == HighScoreList.TAB_FRIENDS && GameManager.instance.HighScoresFriends != null )
		{
			return GameManager.instance.HighScoresFriends.Scores;
		}
		
		return new List<BaseModel.ScoreEntry>();
	}

	/// <summary>
	/// Applies the same merge and sort as createHighScoreLines, then maps each id to its 1-based
	/// position. A repeated id keeps its first, higher position.
	/// </summary>
	private RankCacheEntry CreateRankCacheEntry( long updated, List<BaseModel.ScoreEntry> scores )
	{
		RankCacheEntry entry = new RankCacheEntry();
		entry.Updated = updated;
		entry.Ranks = new Dictionary<string, int>();
		
		WestModel.PlayerModel player = GameManager.instance.playerModel;
		BaseModel.ScoreEntry currentPlayer;
		
		int newPosition = CheckPlayerPositionInScores( scores, player, out currentPlayer );
		UpdatePlayerScoreAndPosition( scores, player, currentPlayer, newPosition );
		
		SortScores( scores );
		
		for( int i = 0; i < ( ( scores == null )? 0 : scores.Count ); i++ )
		{
			if( !entry.Ranks.ContainsKey( scores[ i ].HashedId ) )
			{
				entry.Ranks.Add( scores[ i ].HashedId, i + 1 );
			}
		}

        return entry;
	}
}
