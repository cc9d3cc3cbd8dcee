/*
 * Fills one leaderboard row with a player's rank, name, level, score, posse name and optional
 * photo, and wires up its visit and invite buttons. The owning list calls one of the SetValues
 * overloads on each pooled row, then calls SetPlayerDirection to show rank movement. Colors
 * captured in Awake let a reused row drop the current-player highlight. Inviting runs as a chain:
 * OnInvite checks membership, role and level locally, then asks the server for the target's
 * groups, and OnGroupResult sends the add-member command and updates the button.
 */
using UnityEngine;

public class HighScoreLine : MonoBehaviour
{
	public GUIEventTarget clickableVisit;
	public GUIEventTarget clickableInvite;
	public GameObject visitButton;
	public GameObject inviteButton;
	public UISprite divider;

	public UILabel level;
	public UILabel nickname;
	public UILabel score;
	public UILabel rank;
	public UITexture photo;
	
	/// <summary>
	/// The second SetValues overload stores whatever id it is given, and OnView passes that id to
	/// GetPosseInfo.
	/// </summary>
	public string id{get; protected set;}
	public UISprite ScoreSprite = null;
	public UILabel PosseName = null;
	public UISprite NegativeDirectionSprite = null;
	public UISprite PositiveDirectionSprite = null;
	public UISprite NoDirectionSprite = null;
	public UISprite NewEntrySprite = null;
	public UILabel DirectionScore = null;
	public UILabel Newb = null;
	
	public Color highlight = new Color( 0.3450980392156863f, 0.2509803921568627f, 0.1372549019607843f );
	
	private PopupController menu;
	private int playerLevel;
	private string playerName;
	/// <summary>
	/// The numeric rank is kept next to the "N." label text so the list can compute rank movement
	/// against cached ranks.
	/// </summary>
	public int RankAsNumber { get; protected set; }
	public UIGrid PlayerInfo;
	
	/// <summary>
	/// These are the original label colors from the prefab. They are restored when a pooled row is
	/// reused for someone other than the current player.
	/// </summary>
	private Color nicknameColor, rankColor, scoreColor;
	
	private void Awake()
	{
		nicknameColor = nickname.color;
		rankColor = rank.color;
		scoreColor = score.color;
	}
	
	/// <summary>
	/// Player row setup.
	/// </summary>
	public void SetValues( int level, int rank, int score, string name, string id, PopupController menu, bool hideDivider, bool isCurrentPlayer, bool hideImage, bool friendList, string posseName, string newbText = "" )
    {		
		// Every visual state is written on each call, in both branches, because rows come from a
		// pool and would otherwise keep the values of the previous player.
		this.rank.text = rank + ".";
		RankAsNumber = rank;
		
		nickname.color = isCurrentPlayer ? highlight : nicknameColor;
		this.rank.color = isCurrentPlayer ? highlight : rankColor;
		this.score.color = isCurrentPlayer ? highlight : scoreColor;
		
		nickname.text = name;
		playerName = name;
		playerLevel = level;
		this.level.text = Helpers.FormatNumber( level );
		this.score.text = Helpers.FormatNumber( score );
		this.id = id;
		this.menu = menu;
		this.divider.enabled = !hideDivider;
		
		// The local player's own row never offers a visit button.
		this.visitButton.SetActive(!isCurrentPlayer);
		
		photo.enabled = !hideImage;
		
		// OnVisit closes the stored menu after starting the visit load, so menu has to be set
		// before a click arrives.
		clickableVisit.SetEventHandler(OnVisit, menu);
        clickableInvite.SetEventHandler(OnInvite, null);
        // The invite button starts hidden and is shown only by the posse check below.
        inviteButton.SetActive(false);
				
		if( PosseName != null )
		{
			PosseName.text = posseName;
		}
				
		// Rows built without a Newb label ignore newbText. On rows that have one, a non-empty text
		// replaces the score and its icon.
		if( Newb != null )
		{
			if( string.IsNullOrEmpty( newbText ) )
			{
				Newb.enabled = false;
				ScoreSprite.enabled = true;
				this.score.enabled = true;
			}
			else
			{
				Newb.enabled = true;
				Newb.text = newbText;
				ScoreSprite.enabled = false;
				this.score.enabled = false;
			}
		}
		
		// Invites are offered only on friend lists while online. The local player must be Leader,
		// CoLeader or Deputy of a posse, and the listed player must be neither themselves nor
		// already in that posse's member list.
		if( friendList == true && GameManager.instance.ForceOffline == false )
		{
			WestModel.PosseModel posse = GameManager.instance.playerModel.GetPosseModelActuallyIn();
			string playerId = GameManager.instance.playerModel.HashedId;
            if (posse != null)
			{
				if (posse.GetRoleInPosse(playerId) == WestModel.PosseMemberRole.Leader || posse.GetRoleInPosse(playerId) == WestModel.PosseMemberRole.CoLeader || posse.GetRoleInPosse(playerId) == WestModel.PosseMemberRole.Deputy)
                {
                    if (playerId != id && posse.GetMember(id) == null)
                    {
                        inviteButton.SetActive(true);
                    }
                }
            }
        }               						
    }
	
	/// <summary>
	/// This shorter setup leaves level, posse name, photo and invite button untouched. It always
	/// shows the visit button, whose click goes to OnView instead of OnVisit.
	/// </summary>
	public void SetValues( int rank, int score, string name, string id, bool hideDivider, bool isCurrentPlayer )
    {		
		if( Newb != null )
		{
			Newb.enabled = false;
		}
		
		this.rank.text = rank + ".";
		
		nickname.color = isCurrentPlayer ? highlight : nicknameColor;
		this.rank.color = isCurrentPlayer ? highlight : rankColor;
		this.score.color = isCurrentPlayer ? highlight : scoreColor;
		
		nickname.text = name;
		this.playerName = name;
		this.score.text = Helpers.FormatNumber( score );
		this.id = id;
		this.divider.enabled = !hideDivider;
		
		this.visitButton.SetActive(true);
		
		clickableVisit.SetEventHandler( OnView, menu );
	}
	
	/// <summary>
	/// All five indicators are hidden first, so a reused row shows only those for its new state.
	/// The difference is old rank minus new rank. Moving from 7th to 4th gives 3, the positive
	/// sprite and the text "3". Moving from 4th to 7th gives -3, the negative sprite and "3". No
	/// change shows the neutral sprite with empty text.
	/// </summary>
	public void SetPlayerDirection( bool isNew, int difference )
	{
		NegativeDirectionSprite.gameObject.SetActive( false );
		NoDirectionSprite.gameObject.SetActive( false );
		PositiveDirectionSprite.gameObject.SetActive( false );
		DirectionScore.gameObject.SetActive( false );
		NewEntrySprite.gameObject.SetActive( false ); 
		
		if( isNew )
		{
			NewEntrySprite.gameObject.SetActive( true ); 
		}
		else
		{
			if( difference < 0 )
			{
				NegativeDirectionSprite.gameObject.SetActive( true );
			}
			else if( difference == 0 )
			{
				NoDirectionSprite.gameObject.SetActive( true );
			}
			else if( difference > 0 )
			{
				PositiveDirectionSprite.gameObject.SetActive( true );			
			}
			
			DirectionScore.gameObject.SetActive( true );
			DirectionScore.text = ( difference != 0 )? Mathf.Abs( difference ).ToString() : string.Empty;
		}
	}
	
	/// <summary>
	/// Switches the score icon to the posse point sprite and resets its tint to white. Rows without
	/// a score sprite are left unchanged.
	/// </summary>
	public void UsePosseScoreIcon()
	{
		if( ScoreSprite != null )
		{
			ScoreSprite.spriteName = "ui_icon_possepoint";
			ScoreSprite.color = Color.white;
		}
	}
			
	protected void OnVisit( GUIEventTarget eventTarget, string eventType )
	{
		GameManager.instance.LoadVisitModel( BaseModel.VisitMode.Visit, null, id );
		menu.Close( true );
	}
	
	/// <summary>
	/// Server callback for the GetUserPosses request started by OnInvite. The JSON is an array of
	/// strings, one per group the target is in. Any entry means they already belong to a posse, so
	/// no invite is sent.
	/// </summary>
	protected void OnGroupResult( string groupsRespondJson )
	{
		if ( SignalRClient.instance.lastError != null )
		{
			return;
		}
		
		string[] groups = GameManager.MessageSerializer.DeserializeObject<string[]>(groupsRespondJson);
		if (groups.Length > 0)
		{
			TownManager.instance.townView.hud.SetNotification( "LOC_POSSE_ALREADY_POSSE", 4.0f );
			return;
		}
		
		WestModel.PosseModel posse = GameManager.instance.playerModel.GetPosseModelActuallyIn();
		WestModel.PlayerModel modelPlayer = GameManager.instance.playerModel;
			
		// The joiner level and name come from the values SetValues stored for this row.
		WestModel.AddMemberToPosseCommand command = new WestModel.AddMemberToPosseCommand();
		command.SenderId = modelPlayer.HashedId;
		command.GroupId = posse.Id;
		command.JoinerId = id;
		command.JoinerLevel = playerLevel;
		command.JoinerName = playerName;
		command.Notification = "LOC_POSSE_JOIN_REQUESTED_NOTIFICATION";
		command.ModificationTime = 0;
		
		WestModel.RequestAddToGroupCommand addToPosseCommand = new WestModel.RequestAddToGroupCommand();
		addToPosseCommand.Command = command;
		// The command runs through the model manager and its result is read immediately. Any
		// result other than OK counts as a failure.
		WestModel.DrillModelCommandRespond respond = GameManager.instance.modelManager.ExecuteCommand(addToPosseCommand) as WestModel.DrillModelCommandRespond;
		WestModel.DrillModelResult result = respond.GetModelResult();
		if (result != WestModel.DrillModelResult.OK)
		{
			TownManager.instance.townView.hud.SetNotification( "LOC_POSSE_UNABLE_JOIN", 4.0f );
			
			// If the posse management screen is open, it is refreshed with the posse info.
			if( TownManager.instance.townView.hud.posseManagement.isOpen )
			{
				TownManager.instance.townView.hud.posseManagement.OpenPosseInfo( posse );
			}
		}
		else
		{					
			TownManager.instance.townView.hud.SetNotification( "LOC_POSSE_INVITE_SENT", 4.0f );
			// On success the button is hidden; HighScoreList.OnInviteFailed can show it again for
			// this id.
			inviteButton.SetActive( false );
		}
	}
	
	/// <summary>
	/// Opens posse management on its loading screen, then requests posse info for this row's id.
	/// </summary>
	protected void OnView( GUIEventTarget eventTarget, string eventType )
    {
        TownManager.instance.townView.hud.posseManagement.Open();
		TownManager.instance.townView.hud.posseManagement.ShowLoadScreen(LoadScreenType.Info);
		GameManager.instance.GetPosseInfo( id );
	}
	
	protected void OnInvite( GUIEventTarget eventTarget, string eventType )
	{
		WestModel.PosseModel posse = GameManager.instance.playerModel.GetPosseModelActuallyIn();
		
		if ( posse == null )
		{
			return;
		}
        
		// A target already in the member list gets a state-specific notice. Later checks override
		// earlier ones, and a state that none of them match yields an empty message.
		WestModel.PosseMemberInfo member = posse.GetMember( id );
		
		if( member != null )
		{
			string message = ( member.State == WestModel.PosseMemberState.Normal )? "LOC_POSSE_ALREADY_POSSE" : string.Empty;
			message = ( member.State == WestModel.PosseMemberState.PendingRequest )? "LOC_POSSE_PLAYER_ALREADY_REQUESTING" : message;
			message = ( member.State == WestModel.PosseMemberState.PendingInvite )? "LOC_POSSE_PLAYER_ALREADY_INVITED" : message;
			message = ( member.State == WestModel.PosseMemberState.Banned )? "LOC_POSSE_PLAYER_BANNED" : message;
			
			TownManager.instance.townView.hud.SetNotification( message, 4.0f );
			
			return;
		}
        
		WestModel.PlayerModel model = GameManager.instance.playerModel;
		WestModel.PosseMemberRole role = posse.GetRoleInPosse( model.HashedId );
		
		// Only Leader, CoLeader and Deputy may invite; these are the same roles that make
		// SetValues show the button.
		if( role != WestModel.PosseMemberRole.CoLeader && role != WestModel.PosseMemberRole.Leader && role != WestModel.PosseMemberRole.Deputy )
		{
			TownManager.instance.townView.hud.SetNotification( "LOC_POSSE_INVITE_ROLE", 4.0f );
			
			return;
		}

        // The level checked is the one SetValues stored. For example, a posse requiring level 10
        // rejects a level 8 player.
        if (posse.MinLevelRequired > playerLevel)
		{
			TownManager.instance.townView.hud.SetNotification( "LOC_POSSE_UNABLE_INVITE_LEVEL", 4.0f );
			return;
		}
		
		// The last membership check happens on the server, and OnGroupResult continues the invite.
		GameManager.instance.GetUserPosses(id, new SignalREventHandler(OnGroupResult));
	}
	
	/// <summary>
	/// Shows the invite button again after a failed invite. It is called through
	/// HighScoreList.OnInviteFailed for the row whose id matches.
	/// </summary>
	public void OnInviteFailed()
    {
        inviteButton.SetActive(true);
    }
}
