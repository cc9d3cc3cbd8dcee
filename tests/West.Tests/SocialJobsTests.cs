/*
 * Drives posse, posse event, chat, leaderboard and invite flows from the windows' own handlers
 * down to the model and the server, then checks the same posse rules offline. CreateTown builds
 * the HUD and the posse windows from disabled, filled views whose prefab fields point at other
 * disabled views. Tests open windows, call their non-public handlers through Handle, read the open
 * window from a private field, and wait for server round trips with RunUntil. StartGame and Resume
 * change which player is acting, and each returns the GameManager to use next. The offline class
 * works on one GameTest game and builds posses straight on its model manager.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BaseModel;
using UnityEngine;
using WestModel;
using Xunit;
using static Scene;

/// <summary>
/// Posse, event and social jobs from the game's start against the server stand-in, through the
/// posse windows' own handlers (the windows built from their fields, without a scene).
/// </summary>
public class SocialJobsTests : OnlineGameTest
{
	/// <summary>
	/// The town scene's HUD (none of it running Start) with posse management and its windows, and
	/// a confirmation popup.
	/// </summary>
	protected static TownHUD CreateTown()
	{
		// The town view that comes out is not used by these tests.
		TownView townView;
		TownHUD hud = GameTest.CreateTown(out townView);
		// View builds each component disabled, with its empty fields filled, so none of them runs
		// Start until a test enables it.
		hud.confirmation = View<Confirmation>();
		PosseManagement posses = View<PosseManagement>();
		// The content panel's scroll view is added by hand on the panel's own object.
		posses.ContentPanel.scrollView = posses.ContentPanel.gameObject.AddComponent<UIScrollView>();
		posses.CreatePossePrefab = View<PosseCreate>().gameObject;
		PosseSearch search = View<PosseSearch>();
		// The clickable is put on the row before Fill is called. Fill skips fields that already
		// hold a value, so clicks on this row come from the row's own object.
		PosseSearchLine row = new GameObject("Row").AddComponent<PosseSearchLine>();
		row.ClickablePosseInfo = row.gameObject.AddComponent<Clickable>();
		search.SearchLinePrefab = Fill(row).gameObject;
		posses.SearchPossePrefab = search.gameObject;
		PosseInfoView info = View<PosseInfoView>();
		info.PosseMemberLinePrefab = View<PosseMemberLine>().gameObject;
		posses.PosseInfoPrefab = info.gameObject;
		posses.EditMemberPrefab = View<PosseMemberEdit>().gameObject;
		posses.LoadingrPrefab = View<PosseLoading>().gameObject;
		hud.posseManagement = posses;
		// Only the manager and the popup are enabled. The prefab views stay disabled, so windows
		// made from them do not start until a test enables them, as the search test does.
		posses.enabled = true;
		hud.confirmation.enabled = true;
		// Two frames let the two enabled components run their Start.
		FrameLoop.Run(2);
		return hud;
	}

	protected static T Window<T>(TownHUD hud) where T : PosseWindow
	{
		// The "as" cast returns null when a window of another type is open. The RunUntil
		// conditions depend on this to wait for the window they expect.
		return GetField<PosseWindow>(hud.posseManagement, "currentWindow") as T;
	}

	protected static PosseModel CreatePosse(GameManager gm, string name, PosseJoinType joinType)
	{
		PosseModel posse = new PosseModel();
		posse.PosseName = name;
		posse.Description = "We ride at dawn";
		posse.JoinType = joinType;
		posse.MinLevelRequired = 10;
		Assert.True(gm.GroupManager.CreatePosse(posse));
		// The posse is taken from the player model only after the server's answer has put it
		// there.
		Assert.True(RunUntil(() => gm.playerModel.GetPosseModelActuallyIn() != null));
		return gm.playerModel.GetPosseModelActuallyIn();
	}

	protected static PosseMemberLine MemberLine(TownHUD hud, string memberId)
	{
		// Inactive rows are searched too. The result is null while the member has no row yet,
		// which lets callers poll for it.
		foreach (PosseMemberLine line in Window<PosseInfoView>(hud).GetComponentsInChildren<PosseMemberLine>(true))
		{
			if (line.MemberInfo.MemberId == memberId)
				return line;
		}
		return null;
	}

	/// <summary>
	/// Confirms the open confirmation once its fade has ended.
	/// </summary>
	protected static void Confirm(TownHUD hud)
	{
		// The popup must already be open. Fifteen frames let its fade end before OK is pressed and
		// released like a real click.
		Assert.True(hud.confirmation.isOpen);
		FrameLoop.Run(15);
		Click(hud.confirmation.clickableOK);
	}

	/// <summary>
	/// The player's reward packs of a deck, waiting or open in the saloon.
	/// </summary>
	internal static int Packs(PlayerModel player, DeckName deck)
	{
		// Counts the packs of this deck still waiting, plus one when the saloon's current instant
		// deck is this deck. For example, two waiting and one open give 3.
		return player.Recruit.RewardPacks.FindAll(p => p.Pack == deck).Count + (player.Recruit.CurrentInstantDeckType == deck ? 1 : 0);
	}

	protected static string Notice(TownHUD hud)
	{
		// The HUD's notification label, which the tests compare with localized texts.
		return hud.labelNotification.text;
	}

	[Fact]
	public void APosseIsCreatedAndModifiedThroughItsForm()
	{
		GameManager gm = StartGame("Wyatt");
		TownHUD hud = CreateTown();
		hud.posseManagement.Open();
		PosseCreate form = Window<PosseCreate>(hud);
		// The two-letter name gets the name error, and the form stays the open window.
		form.PosseName.value = "Al";
		form.PosseDescription.value = "We ride at dawn";
		Handle(form, "OnClickCreate");
		Assert.Equal(LocalizationManager.GetText("LOC_POSSE_NAME_ERROR"), Notice(hud));
		Assert.Same(form, Window<PosseCreate>(hud));
		FrameLoop.Run(10);
		// Ten frames later, no posse exists even as a pending one, which shows that the refused
		// form sent nothing.
		Assert.Null(gm.playerModel.GetPosseModelMaybeIn());

		form.PosseName.value = "Rangers";
		// One step up on each control turns the form's starting values into Request and level 11,
		// as the assertions below expect.
		Handle(form, "OnClickJoinTypeIncrease");
		Handle(form, "OnClickJoinLevelIncrease");
		Handle(form, "OnClickCreate");
		Assert.True(RunUntil(() => gm.playerModel.GetPosseModelActuallyIn() != null));
		PosseModel posse = gm.playerModel.GetPosseModelActuallyIn();
		Assert.Equal("Rangers", posse.PosseName);
		Assert.Equal(PosseJoinType.Request, posse.JoinType);
		Assert.Equal(11, posse.MinLevelRequired);
		Assert.True(posse.IsPosseLeader(gm.playerModel.HashedId));
		// Once the posse is created, the manager moves on to the posse's info window.
		Assert.True(RunUntil(() => Window<PosseInfoView>(hud) != null));

		// Edit reopens the create form, this time for the existing posse, and its create button
		// sends the change.
		Handle(Window<PosseInfoView>(hud), "OnClickEdit");
		form = Window<PosseCreate>(hud);
		form.PosseDescription.value = "Sheriffs only";
		// One step down brings the join type back to Open.
		Handle(form, "OnClickJoinTypeDecrease");
		Handle(form, "OnClickCreate");
		// The wait watches the posse object fetched before the edit, so the server's answer must
		// update that same instance.
		Assert.True(RunUntil(() => posse.Description == "Sheriffs only"));
		Assert.Equal(PosseJoinType.Open, posse.JoinType);
	}

	[Fact]
	public void PossesAreSearchedAndOneIsViewed()
	{
		// Another player creates the posse first, so the second player finds it only through the
		// server.
		string posseId = CreatePosse(StartGame("Wyatt"), "Rangers", PosseJoinType.Open).Id;
		GameManager gm = StartGame("Doc");
		TownHUD hud = CreateTown();
		hud.posseManagement.Open();
		// The opening search fills the search tab and leaves the create form open.
		Assert.True(RunUntil(() => gm.PosseSearchResult != null));
		// Five frames settle the opening search. The create form is the window still open
		// afterwards.
		FrameLoop.Run(5);
		Assert.NotNull(Window<PosseCreate>(hud));
		// The right-hand button switches to the search tab.
		Handle(hud.posseManagement, "OnClickRight");
		PosseSearch search = Window<PosseSearch>(hud);
		// The tab's window starts as the prefab's copy would, from the answer kept.
		search.enabled = true;
		// Once enabled, the window builds its rows from the search answer the game has kept.
		FrameLoop.Run(2);
		Assert.Contains(search.GetComponentsInChildren<PosseSearchLine>(true), r => r.PosseID == posseId);
		// The padded, mixed-case text must be kept as the keyword "rANg" with the spaces trimmed
		// and the case unchanged, and must still find "Rangers".
		search.SearchText.value = "  rANg ";
		Handle(search, "OnClickSearch");
		Assert.True(RunUntil(() => Window<PosseSearch>(hud) != null && gm.PosseSearchKeyword == "rANg"));
		Window<PosseSearch>(hud).enabled = true;
		FrameLoop.Run(2);
		// After the second search, exactly one row must belong to this posse.
		PosseSearchLine row = Assert.Single(Window<PosseSearch>(hud).GetComponentsInChildren<PosseSearchLine>(true), r => r.PosseID == posseId);
		Assert.Equal("Rangers", row.PosseName.text);
		// The row shows the member count over the economy's maximum, here "1/" and that maximum.
		Assert.Equal("1/" + gm.gameEconomyData.MaxMembersInPosse, row.MemberAmount.text);

		// The row's clickable is passed as the event target, the way its button would pass it.
		Handle(Window<PosseSearch>(hud), "OnClickPosseInfo", row.ClickablePosseInfo);
		Assert.True(RunUntil(() => Window<PosseInfoView>(hud) != null));
		PosseInfoView info = Window<PosseInfoView>(hud);
		Assert.Equal(posseId, info.PosseInfo.Id);
		Assert.Equal("Rangers", info.PosseName.text);
		Assert.Equal(LocalizationManager.GetText("LOC_POSSE_JOIN"), info.LeaveJoin.text);
		// The info window opens while the search tab stays current, and looking at a posse does
		// not make the player a member.
		Assert.Equal(1, hud.posseManagement.CurrentTab);
		Assert.Null(gm.playerModel.GetPosseModelMaybeIn());
	}

	[Fact]
	public void ARequestIsAcceptedAndTheLeaderMustPromoteBeforeDisbanding()
	{
		GameManager leader = StartGame("Wyatt");
		string leaderId = leader.playerModel.HashedId;
		string posseId = CreatePosse(leader, "Rangers", PosseJoinType.Request).Id;
		// The leader is saved so that the game can be resumed as that player later.
		SaveGame(leader);

		GameManager gm = StartGame("Doc");
		string docId = gm.playerModel.HashedId;
		TownHUD hud = CreateTown();
		hud.posseManagement.Open();
		// This player holds no local copy of the posse, so the info window is opened with the
		// server's copy.
		hud.posseManagement.OpenPosseInfo(GameManager.MessageSerializer.DeserializeObject<PosseModel>(Request(SignalRClient.instance, "GetGroupModel", posseId, null)));
		// Because the posse's join type is Request, the button offers a request to join.
		Assert.Equal(LocalizationManager.GetText("LOC_POSSE_REQUEST_TO_JOIN"), Window<PosseInfoView>(hud).LeaveJoin.text);
		Handle(Window<PosseInfoView>(hud), "OnClickLeaveJoin");
		Assert.True(RunUntil(() => gm.playerModel.GetPosseModelMaybeIn() != null));
		// A pending request counts for GetPosseModelMaybeIn but not for GetPosseModelActuallyIn.
		Assert.Equal(PosseMemberState.PendingRequest, gm.playerModel.GetPosseModelMaybeIn().GetMember(docId).State);
		Assert.Null(gm.playerModel.GetPosseModelActuallyIn());

		gm = Resume(gm, "Wyatt", leaderId);
		hud = CreateTown();
		hud.posseManagement.Open();
		// With the leader back, opening the manager shows the info window. The wait lasts until
		// the requester's row appears.
		Assert.True(RunUntil(() => MemberLine(hud, docId) != null));
		// The edit button on the pending member's row accepts the request, which makes the member
		// active and the active count 2.
		Handle(Window<PosseInfoView>(hud), "OnClickMemberEdit", MemberLine(hud, docId).ClickableEdit);
		PosseModel posse = gm.playerModel.GetPosseModelActuallyIn();
		Assert.True(RunUntil(() => posse.IsPosseMember(docId)));
		Assert.Equal(2, posse.GetActiveMembers());

		// The leader tries to disband a posse that still has a member.
		Assert.True(RunUntil(() => Window<PosseInfoView>(hud) != null));
		// For the leader, leaving means disbanding. While another member remains, the confirmed
		// request is refused with the promote-first notice, and neither the leader nor the count
		// changes.
		Handle(Window<PosseInfoView>(hud), "OnClickLeaveJoin");
		Confirm(hud);
		Assert.Equal(LocalizationManager.GetText("LOC_POSSE_PROMOTE_FIRST"), Notice(hud));
		FrameLoop.Run(10);
		Assert.True(posse.IsPosseLeader(leaderId));
		Assert.Equal(2, posse.GetActiveMembers());

		// Back as the member, leaving is confirmed. The player drops the posse, and the server no
		// longer lists the member.
		gm = Resume(gm, "Doc", docId);
		hud = CreateTown();
		hud.posseManagement.Open();
		Handle(Window<PosseInfoView>(hud), "OnClickLeaveJoin");
		Confirm(hud);
		Assert.True(RunUntil(() => gm.playerModel.GetPosseModelMaybeIn() == null));
		Assert.False(GameManager.MessageSerializer.DeserializeObject<PosseModel>(Request(SignalRClient.instance, "GetGroupModel", posseId, null)).IsPosseMember(docId));
	}

	[Fact]
	public void ARequestRefusedByTheLevelRuleIsToldAndALaterOneIsPending()
	{
		string posseId = CreatePosse(StartGame("Wyatt"), "Rangers", PosseJoinType.Request).Id;
		GameManager gm = StartGame("Doc");
		// Level 9 is below the posse's minimum of 10, so the request is refused with the level
		// notice.
		gm.playerModel.Level = 9;
		TownHUD hud = CreateTown();
		hud.posseManagement.Open();
		hud.posseManagement.OpenPosseInfo(GameManager.MessageSerializer.DeserializeObject<PosseModel>(Request(SignalRClient.instance, "GetGroupModel", posseId, null)));
		Handle(Window<PosseInfoView>(hud), "OnClickLeaveJoin");
		Assert.True(RunUntil(() => Notice(hud) == LocalizationManager.GetText("LOC_POSSE_UNABLE_JOIN_LEVEL")));
		Assert.Equal(posseId, Window<PosseInfoView>(hud).PosseInfo.Id);
		// The info window still shows the posse, and no local group model was stored for it.
		Assert.Null(gm.modelManager.GetGroupModel(posseId));

		// At level 12 the same button sends a pending request, and the button's text changes to
		// cancel the request.
		gm.playerModel.Level = 12;
		Handle(Window<PosseInfoView>(hud), "OnClickLeaveJoin");
		Assert.True(RunUntil(() => Window<PosseInfoView>(hud) != null && gm.playerModel.GetPosseId() == posseId));
		Assert.Equal(LocalizationManager.GetText("LOC_POSSE_CANCEL_REQUEST"), Window<PosseInfoView>(hud).LeaveJoin.text);
	}

	[Fact]
	public void TheLeaderAloneDisbandsThePosse()
	{
		GameManager gm = StartGame("Wyatt");
		CreatePosse(gm, "Dust Devils", PosseJoinType.Open);
		TownHUD hud = CreateTown();
		hud.posseManagement.Open();
		// As the only member, the leader sees Disband, and confirming it removes the posse so that
		// a search for "Dust" finds nothing.
		Assert.Equal(LocalizationManager.GetText("LOC_POSSE_DISBAND"), Window<PosseInfoView>(hud).LeaveJoin.text);
		Handle(Window<PosseInfoView>(hud), "OnClickLeaveJoin");
		Confirm(hud);
		Assert.True(RunUntil(() => gm.playerModel.GetPosseModelMaybeIn() == null));
		Assert.Empty(GameManager.MessageSerializer.DeserializeObject<List<PosseModel>>(Request(SignalRClient.instance, "SearchPosses", "Dust", null)));
	}

	[Fact]
	public void TheLeaderPromotesAndBansAMemberAndInvitesAnother()
	{
		GameManager gm = StartGame("Ike");
		string ikeId = gm.playerModel.HashedId;
		// The third player is saved first so that the leader can invite them later from a
		// high-score row.
		SaveGame(gm);
		GameManager leader = StartGame("Wyatt");
		string leaderId = leader.playerModel.HashedId;
		string posseId = CreatePosse(leader, "Rangers", PosseJoinType.Open).Id;
		SaveGame(leader);
		gm = StartGame("Doc");
		string docId = gm.playerModel.HashedId;
		TownHUD hud = CreateTown();
		hud.posseManagement.Open();
		hud.posseManagement.OpenPosseInfo(GameManager.MessageSerializer.DeserializeObject<PosseModel>(Request(SignalRClient.instance, "GetGroupModel", posseId, null)));
		Handle(Window<PosseInfoView>(hud), "OnClickLeaveJoin");
		Assert.True(RunUntil(() => gm.playerModel.GetPosseModelActuallyIn() != null));

		gm = Resume(gm, "Wyatt", leaderId);
		PosseModel posse = gm.playerModel.GetPosseModelActuallyIn();
		hud = CreateTown();
		hud.posseManagement.Open();
		// The leader tries to demote himself.
		Handle(Window<PosseInfoView>(hud), "OnClickMemberEdit", MemberLine(hud, leaderId).ClickableEdit);
		Handle(Window<PosseMemberEdit>(hud), "OnClickDecreaseRole");
		Assert.Equal(LocalizationManager.GetText("LOC_POSSE_LEADER_DEMOTE"), Notice(hud));
		Assert.Equal(PosseMemberRole.Leader, posse.GetRoleInPosse(leaderId));

		// One step up from member makes the player a deputy. Save then sends the change, and the
		// role updates after the server answers.
		hud.posseManagement.OpenMemberEdit(docId);
		PosseMemberEdit edit = Window<PosseMemberEdit>(hud);
		Handle(edit, "OnClickIncreaseRole");
		Handle(edit, "OnClickSave");
		Assert.True(RunUntil(() => posse.GetRoleInPosse(docId) == PosseMemberRole.Deputy));
		hud.posseManagement.OpenMemberEdit(docId);
		// The ban sets the member's state to Banned, brings the active count back to 1, and leaves
		// the server listing no posses for the banned player.
		Handle(Window<PosseMemberEdit>(hud), "OnClickBan");
		Assert.True(RunUntil(() => posse.GetMember(docId).State == PosseMemberState.Banned));
		Assert.Equal(1, posse.GetActiveMembers());
		Assert.Empty(GameManager.MessageSerializer.DeserializeObject<string[]>(Request(SignalRClient.instance, "GetUserPosses", docId, null)));

		HighScoreLine row = View<HighScoreLine>();
		// The row is set up for the saved third player with the test's values, including the posse
		// manager, so its invite button shows.
		row.SetValues(12, 2, 0, "Ike", ikeId, hud.posseManagement, false, false, true, true, null);
		Assert.True(row.inviteButton.activeSelf);
		Handle(row, "OnInvite");
		// The invite adds the player as PendingInvite, shows the sent notice and hides the button.
		Assert.True(RunUntil(() => posse.GetMember(ikeId) != null));
		Assert.Equal(PosseMemberState.PendingInvite, posse.GetMember(ikeId).State);
		Assert.Equal(LocalizationManager.GetText("LOC_POSSE_INVITE_SENT"), Notice(hud));
		Assert.False(row.inviteButton.activeSelf);
	}

	[Fact]
	public void PosseChatSendsALineAndMarksTheChatRead()
	{
		GameManager gm = StartGame("Wyatt");
		PosseModel posse = CreatePosse(gm, "Rangers", PosseJoinType.Open);
		// Creating the posse already puts a join notification into its chat.
		Assert.Contains(posse.ChatMessages, m => m.IsNotification && m.Message == "LOC_POSSE_JOIN_NOTIFICATION");
		ChatDialog chat = View<ChatDialog>();
		ChatLine line = View<ChatLine>();
		// The line prefab is another disabled view, so each copy starts disabled.
		chat.chatLinePrefab = line.gameObject;
		chat.enabled = true;
		FrameLoop.Run(2);
		Handle(chat, "OnClickToggle");
		Assert.True(chat.IsOpen);
		int messages = posse.ChatMessages.Count;

		// Input made only of spaces sends nothing, and the chat is unchanged ten frames later.
		chat.input.value = "   ";
		Handle(chat, "OnClickSend");
		FrameLoop.Run(10);
		Assert.Equal(messages, posse.ChatMessages.Count);

		chat.input.value = "Howdy";
		Handle(chat, "OnClickSend");
		// The input is cleared at once, before the server hands the line back.
		Assert.Equal(string.Empty, chat.input.value);
		Assert.True(RunUntil(() => posse.ChatMessages.Count == messages + 1));
		// The new line is appended after the existing messages. It carries the sender's Leader
		// role, adds one ChatLine per message, and marks the chat read up to its last message.
		ChatMessage sent = posse.ChatMessages[messages];
		Assert.Equal("Howdy", sent.Message);
		Assert.Equal(PosseMemberRole.Leader, sent.Role);
		Assert.Equal(messages + 1, chat.lineContainer.GetComponentsInChildren<ChatLine>(true).Length);
		Assert.Equal(posse.GetLastChatTime(), gm.playerModel.LastReadChatTime);
	}

	[Fact]
	public void APosseEventIsAnnouncedEarnsPointsPaysItsTierAndRanksThePosse()
	{
		GameManager gm = StartGame("Wyatt");
		PosseModel posse = CreatePosse(gm, "Rangers", PosseJoinType.Open);
		TownHUD hud = CreateTown();
		// The posse's clock is set inside the Gold Rush of 14 December 2026.
		posse.Created = new DateTime(2026, 12, 15, 12, 0, 0, DateTimeKind.Utc).AddMilliseconds(-posse.LifeTime);
		PosseEventInfo info = gm.gameEconomyData.PosseEventData.GetCurrentEvent(posse.TimeStamp);
		// The town's load starts the posse event running now.
		SetProperty(TownManager.instance, typeof(TownManager), "Loaded", true);
		FrameLoop.Step();
		Assert.True(RunUntil(() => posse.LatestPosseEventName == info.Name));
		PosseEventModel posseEvent = gm.playerModel.CurrentPosseEventModel;
		Assert.Equal(info.Name, posseEvent.Name);

		hud.EventStartPopup = View<EventStartPopup>();
		hud.EventStartPopup.enabled = true;
		FrameLoop.Run(2);
		// Showing the pops opens the start popup and records it as shown, so it will not open
		// again.
		gm.GroupManager.TryShowEventPops();
		Assert.True(hud.EventStartPopup.isOpen);
		Assert.True(posseEvent.StartPopupShown);

		DailyEventModel dailyEvent = gm.playerModel.DailyEventModel;
		Assert.Equal(DrillModelResult.OK, Execute(gm.modelManager, new StartDailyEventCommand(dailyEvent)));
		DailyEventRewardLevelData level = gm.gameEconomyData.GetDailyEventRewardData(dailyEvent.RaidSiteType).GetLevelData(dailyEvent.EventLevel);
		// The livestock added is exactly what fills every wagon, wagons times amount per wagon.
		// For example, 2 cow wagons of 5 give 10 cows.
		dailyEvent.AddLivestock(LivestockType.Cow, level.CowWagons * level.CowAmountPerWagon);
		dailyEvent.AddLivestock(LivestockType.Horse, level.HorseWagons * level.HorseAmountPerWagon);
		// The points are computed before the end command so that the posse's total can be compared
		// with them.
		int points = dailyEvent.CalculateDailyEventRewardPoints();
		EndDailyEventCommand end = new EndDailyEventCommand(dailyEvent);
		end.PosseNotification = "LOC_POSSE_ADDED_POINTS";
		gm.modelManager.ExecuteCommand(end);
		// Ending the event marks the player as a participant. The points then reach the posse's
		// event total and the member's latest points through the server.
		Assert.True(posseEvent.Participated);
		Assert.True(RunUntil(() => posse.GetPosseEventPoints(info.Name) == points));
		Assert.Equal(points, posse.GetMember(gm.playerModel.HashedId).LatestPosseEventPoints);

		MapManager map = AddDisabled<MapManager>("MapManager");
		// The map manager is registered as the static instance, and the objective view's claim
		// reaches the HUD through it.
		SetProperty(null, typeof(MapManager), "instance", map);
		map.hud = hud;
		hud.PosseEventDialog = View<PosseEvent>();
		hud.PosseEventDialog.GlowAnimationPrefab = new GameObject("Glow").AddComponent<UISprite>().gameObject;
		hud.PosseEventDialog.StaticPanel.gameObject.AddComponent<Camera>();
		hud.TopmostContainer = new GameObject("Topmost");
		hud.TopmostContainerCamera = hud.TopmostContainer.AddComponent<Camera>();
		// Every public UIAtlas field of the HUD gets an empty atlas.
		foreach (FieldInfo atlas in typeof(TownHUD).GetFields())
		{
			if (atlas.FieldType == typeof(UIAtlas))
				atlas.SetValue(hud, new GameObject(atlas.Name).AddComponent<UIAtlas>());
		}
		hud.clickableSaloonDrawTimer = new GameObject("DrawTimer").AddComponent<Clickable>();
		PosseEventObjectiveView objective = View<PosseEventObjectiveView>();
		// The first tier's view (its reward card needs the saloon's card prefab).
		SetField(objective, "tier", 1);
		// Claiming tier 1 adds exactly one TrainPackGR1 pack and marks the tier claimed.
		int packs = Packs(gm.playerModel, DeckName.TrainPackGR1);
		Handle(objective, "OnClaimReward");
		Assert.Equal(packs + 1, Packs(gm.playerModel, DeckName.TrainPackGR1));
		Assert.True(posseEvent.IsRewardClaimedForTier(1));
		// The same tier claimed a second time.
		Handle(objective, "OnClaimReward");
		// A second claim of the same tier is refused with a notice, and no pack is added.
		Assert.Equal(LocalizationManager.GetText("LOC_POSSE_EVENT_CANNOT_REWARD"), Notice(hud));
		Assert.Equal(packs + 1, Packs(gm.playerModel, DeckName.TrainPackGR1));

		PosseLeaderboardList board = View<PosseLeaderboardList>();
		board.LeaderboardLinePrefab = View<HighScoreLine>().gameObject;
		board.LoadingPrefab = View<PosseLoading>().gameObject;
		board.HighScoreContainer.AddComponent<UIScrollView>();
		board.enabled = true;
		// The event's leaderboard must show a single line with the posse's name and id and its
		// points in the game's number format.
		board.GetPosseLeaderboard(info.GetLeaderboardId());
		Assert.True(RunUntil(() => board.HighScoreContainer.GetComponentsInChildren<HighScoreLine>().Length == 1));
		HighScoreLine line = board.HighScoreContainer.GetComponentInChildren<HighScoreLine>();
		Assert.Equal("Rangers", line.nickname.text);
		Assert.Equal(posse.Id, line.id);
		Assert.Equal(Helpers.FormatNumber(points), line.score.text);
	}
	/// <summary>
	/// RankCache keeps its caches in a private static dictionary that lives across tests, so it is
	/// cleared first, before any earlier test's ranks can be compared.
	/// </summary>
	[Fact]
	public void HighScoresListPlayersByScoreAndMarkRankChanges()
	{
		((System.Collections.IDictionary)typeof(RankCache).GetField("caches", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		GameManager gm = StartGame("Doc");
		string docId = gm.playerModel.HashedId;
		// Two players are saved with scores 500 and 100, and the second one stays the acting
		// player.
		gm.playerModel.SetScore(500);
		SaveGame(gm);
		gm = StartGame("Wyatt");
		gm.playerModel.SetScore(100);
		SaveGame(gm);
		TownHUD hud = CreateTown();
		HighScoreList list = View<HighScoreList>();
		list.highScoreLinePrefab = View<HighScoreLine>().gameObject;
		list.highScoreContainer.AddComponent<UIScrollView>();
		list.highScoreContainer.AddComponent<UIPanel>();
		list.enabled = true;
		hud.highScoreList = list;
		FrameLoop.Run(2);
		// Rows are sorted by rank because the order of the pooled children does not follow it.
		Func<HighScoreLine[]> rows = delegate
		{
			HighScoreLine[] lines = list.highScoreContainer.GetComponentsInChildren<HighScoreLine>();
			Array.Sort(lines, (a, b) => a.RankAsNumber.CompareTo(b.RankAsNumber));
			return lines;
		};
		list.Open();
		Assert.True(RunUntil(() => gm.HighScoresFriends != null && gm.HighScoresFriends.Scores.Count > 0 && rows().Length == 2));
		// The player with the higher score leads. The acting player's own row, second, hides its
		// visit button, and the first row is marked new because no earlier ranks exist.
		Assert.Equal(new[] { "Doc", "Wyatt" }, Array.ConvertAll(rows(), r => r.nickname.text));
		Assert.False(rows()[1].visitButton.activeSelf);
		Assert.True(rows()[0].NewEntrySprite.gameObject.activeSelf);

		Handle(list, "OnClickTab3");
		// The third tab lists only the acting player.
		Assert.Equal(new[] { "Wyatt" }, Array.ConvertAll(rows(), r => r.nickname.text));
		// Friends need a Facebook login, which the stand-in never gives.
		list.OnFBConnect(null, null);
		Assert.True(list.facebookContainer.activeSelf);
		Handle(list, "OnClickTab1");

		// After the refresh time the ranks of the next list are kept, and the one after is
		// marked against them.
		for (int i = 1; i <= 2; i++)
		{
			// The first pass keeps the current ranks as the reference. The second raises the score
			// from 100 to 900 and reloads, so the acting player moves to first with an up mark of
			// 1 and the other row is marked down.
			if (i == 2)
				gm.playerModel.SetScore(900);
			// Moving the player's clock past RankCacheRefreshTime by one second lets the next load
			// replace the kept ranks.
			gm.playerModel.Created = gm.playerModel.Created.AddSeconds(gm.gameEconomyData.RankCacheRefreshTime + 1);
			BaseModel.HighScores old = gm.HighScores;
			gm.GetHighScoreList();
			// The wait ends when a new HighScores object replaces the old one.
			Assert.True(RunUntil(() => gm.HighScores != old));
		}
		Assert.Equal(new[] { "Wyatt", "Doc" }, Array.ConvertAll(rows(), r => r.nickname.text));
		Assert.True(rows()[0].PositiveDirectionSprite.gameObject.activeSelf);
		Assert.Equal("1", rows()[0].DirectionScore.text);
		Assert.True(rows()[1].NegativeDirectionSprite.gameObject.activeSelf);
		// Only the player's own row is highlighted, whichever pooled row showed it before.
		Assert.Equal(rows()[0].highlight, rows()[0].nickname.color);
		// The second row belongs to the other player, so its name must not carry the highlight
		// color.
		Assert.NotEqual(rows()[1].highlight, rows()[1].nickname.color);
	}

	[Fact]
	public void AnInviteeClaimsItsRewardAndTheInviterIsPaidForIt()
	{
		GameManager gm = StartGame("Doc");
		string docId = gm.playerModel.HashedId;
		// The inviter is saved so that the invitee's command can point at a stored player.
		SaveGame(gm);
		gm = StartGame("Ike");
		TownHUD hud = CreateTown();
		// The Facebook stand-in gives no invite link, so the invite is set as the link would.
		SetInviterCommand invited = new SetInviterCommand(gm.playerModel);
		// The inviter is set to the saved player's hashed id with reward "invite1", as following
		// the invite link would set it.
		invited.HashedId = docId;
		invited.FacebookId = "fb-doc";
		invited.RewardId = "invite1";
		gm.modelManager.ExecuteCommand(invited);
		hud.FBInviteDialog = View<FBInviteDialog>();
		hud.FBInviteDialog.enabled = true;
		FrameLoop.Run(2);
		hud.FBInviteDialog.Open();
		// The dialog offers 10, matching the 10 diamonds that the direct claim pays below.
		Assert.Equal("10", hud.FBInviteDialog.InviteAmount.text);
		Assert.True(hud.FBInviteDialog.YesNoButtons.activeSelf);
		// Claiming needs a Facebook login, which the stand-in refuses: nothing is paid.
		int diamonds = gm.playerModel.Diamonds.Value;
		// Both handlers, called without a login, pay nothing and leave the inviter unrewarded.
		hud.FBInviteDialog.OnOkClick(null, null);
		hud.FBInviteDialog.OnInviteClick(null, null);
		Assert.Equal(diamonds, gm.playerModel.Diamonds.Value);
		Assert.False(gm.playerModel.Inviter.Rewarded);

		ClaimInviteeRewardCommand claim = new ClaimInviteeRewardCommand(gm.playerModel);
		claim.FacebookId = "fb-ike";
		claim.RewardId = gm.playerModel.Inviter.RewardId;
		// The claim command pays 10 once. A repeat is refused and leaves the balance unchanged.
		Assert.Equal(DrillModelResult.OK, Execute(gm.modelManager, claim));
		Assert.Equal(diamonds + 10, gm.playerModel.Diamonds.Value);
		Assert.NotEqual(DrillModelResult.OK, Execute(gm.modelManager, claim));
		Assert.Equal(diamonds + 10, gm.playerModel.Diamonds.Value);

		gm = Resume(gm, "Doc", docId);
		// Resuming the inviter brings the invitee's response from the server, under the invitee's
		// name.
		Assert.True(RunUntil(() => gm.playerModel.InviteResponses.Count == 1));
		Assert.Equal("Ike", gm.playerModel.InviteResponses[0].Name);
		hud = CreateTown();
		hud.FBInvitationReward = View<FBInvitationReward>();
		hud.FBInvitationReward.enabled = true;
		FrameLoop.Run(2);
		hud.FBInvitationReward.Open();
		// One friend answered, worth 20 diamonds. OK pays them and leaves no unclaimed
		// invitations.
		Assert.Equal("1", hud.FBInvitationReward.friendsLabel.text);
		Assert.Equal("20", hud.FBInvitationReward.diamondsLabel.text);
		diamonds = gm.playerModel.Diamonds.Value;
		Handle(hud.FBInvitationReward, "OnClickOK");
		Assert.Equal(diamonds + 20, gm.playerModel.Diamonds.Value);
		Assert.Empty(gm.playerModel.GetUnclaimedInvitations());
	}

}

/// <summary>
/// The social jobs' local parts, offline: the daily event and its train.
/// </summary>
public class SocialOfflineJobsTests : GameTest
{
	/// <summary>
	/// Sets the player's clock (its creation time, the life time kept) to the given UTC time.
	/// </summary>
	protected void SetClock(DateTime utc)
	{
		// TimeStamp runs from Created plus LifeTime, so backing Created off by LifeTime makes the
		// player's time read the given moment. For example, a LifeTime of 60000 puts Created one
		// minute earlier.
		gm.playerModel.Created = utc.AddMilliseconds(-gm.playerModel.LifeTime);
	}

	protected PosseEvent CreateEventDialog(TownView townView)
	{
		// The railroad gets an engine prefab and two car prefabs. It also needs a registered map
		// manager, a tutorial object and an event badge whose label is set in private fields, and
		// then two frames to start them.
		TownRailroad railroad = View<TownRailroad>();
		TrainView train = View<TrainView>();
		railroad.TrainEnginePrefab = train.gameObject;
		railroad.TrainCarPrefabs = new[] { new GameObject("CowCar"), new GameObject("HorseCar") };
		townView.townRailroad = railroad;
		SetProperty(null, typeof(MapManager), "instance", AddDisabled<MapManager>("MapManager"));
		new GameObject("TutorialLogic").AddComponent<TutorialLogic>();
		NewEventNotification badge = AddDisabled<NewEventNotification>("EventNotification");
		SetField(badge, "amount", badge.gameObject.AddComponent<UILabel>());
		SetField(townView.hud, "eventNotification", badge);
		FrameLoop.Run(2);
		return View<PosseEvent>();
	}

	[Fact]
	public void TheDailyEventStartsItsTrainAndSendsItForTheTrainPack()
	{
		TownView townView;
		TownHUD hud = CreateTown(out townView);
		PosseEvent dialog = CreateEventDialog(townView);
		DailyEventModel dailyEvent = gm.playerModel.DailyEventModel;
		gm.playerModel.Tutorial.EventsIntroduced = true;

		// Five minutes before the next posse event the daily event can't start.
		SetClock(new DateTime(2026, 12, 13, 23, 55, 0, DateTimeKind.Utc));
		// Five minutes before the next posse event, starting is refused with a notice that
		// includes those five minutes formatted, and no train appears.
		Handle(dialog, "OnStartEvent");
		Assert.False(dailyEvent.Running);
		Assert.Contains(Helpers.FormatTime2ofDHMS(TimeSpan.FromMinutes(5)), hud.labelNotification.text);
		Assert.Null(townView.townRailroad.GetComponentInChildren<TrainView>(true));

		// Inside the event, the daily event runs as Gold Rush, and its train gets one car per cow
		// and horse wagon.
		SetClock(new DateTime(2026, 12, 15, 12, 0, 0, DateTimeKind.Utc));
		Handle(dialog, "OnStartEvent");
		Assert.True(dailyEvent.Running);
		Assert.Equal(RaidSiteType.GoldRush, dailyEvent.RaidSiteType);
		DailyEventRewardLevelData level = gm.gameEconomyData.GetDailyEventRewardData(dailyEvent.RaidSiteType).GetLevelData(dailyEvent.EventLevel);
		TrainView train = townView.townRailroad.GetComponentInChildren<TrainView>(true);
		Assert.NotNull(train);
		Assert.Equal(level.CowWagons + level.HorseWagons, GetField<List<GameObject>>(train, "cars").Count);

		dailyEvent.AddLivestock(LivestockType.Cow, level.CowWagons * level.CowAmountPerWagon);
		dailyEvent.AddLivestock(LivestockType.Horse, level.HorseWagons * level.HorseAmountPerWagon);
		int packs = SocialJobsTests.Packs(gm.playerModel, level.DeckName);
		// The dialog's OnOpen (which builds the whole tab) keeps the event model.
		SetField(dialog, "dailyEventModel", dailyEvent);
		// Sending the full train ends the event, adds one pack of the level's deck and starts the
		// train leaving.
		Handle(dialog, "OnSendTrain");
		Assert.False(dailyEvent.Running);
		Assert.Equal(packs + 1, SocialJobsTests.Packs(gm.playerModel, level.DeckName));
		Assert.True(townView.townRailroad.IsTrainDeparting());
	}

	[Fact]
	public void PosseFeaturesAreRefusedWhileSocialIsOffline()
	{
		TownView townView;
		TownHUD hud = CreateTown(out townView);
		PosseEvent dialog = CreateEventDialog(townView);
		hud.posseManagement = View<PosseManagement>();
		// This game never reaches the server, so social features are off and the posse window
		// refuses to open.
		Assert.False(gm.GroupManager.SocialEnabled);
		Handle(hud, "OnClickPosseManagement");
		Assert.Equal(LocalizationManager.GetText("LOC_POSSES_OFFLINE"), hud.labelNotification.text);
		Assert.False(hud.posseManagement.isOpen);

		// The label is cleared so that the next notice is known to come from the tab handler.
		hud.labelNotification.text = string.Empty;
		Handle(dialog, "OnClickTab2");
		Assert.Equal(LocalizationManager.GetText("LOC_POSSES_OFFLINE"), hud.labelNotification.text);
		// The posse tab is refused, and the dialog stays on tab 0.
		Assert.Equal(0, dialog.CurrentTab);

		// A posse member's half-filled train can't be sent while its points can't reach the posse.
		SetClock(new DateTime(2026, 12, 15, 12, 0, 0, DateTimeKind.Utc));
		// With one cow loaded and a posse id set, sending is refused with its own notice, and the
		// event keeps running with the cow still loaded.
		Handle(dialog, "OnStartEvent");
		DailyEventModel dailyEvent = gm.playerModel.DailyEventModel;
		dailyEvent.AddLivestock(LivestockType.Cow, 1);
		gm.playerModel.SetPosseId("posse1");
		SetField(dialog, "dailyEventModel", dailyEvent);
		Handle(dialog, "OnSendTrain");
		Assert.Equal(LocalizationManager.GetText("LOC_POSSES_OFFLINE_CANT_SEND"), hud.labelNotification.text);
		Assert.True(dailyEvent.Running);
		Assert.Equal(1, dailyEvent.GetLivestock(LivestockType.Cow));
	}

	/// <summary>
	/// A posse led by the player, held by the player's own model manager, joined by the given
	/// members (all level 12, ids "m1", "m2"...).
	/// </summary>
	private PosseModel CreatePosse(int members)
	{
		// The leader's id is fixed as "leader" so that the commands below can name it. The posse
		// is added to the player's own model manager before it is created.
		gm.playerModel.HashedId = "leader";
		PosseModel posse = new PosseModel("posse1");
		gm.modelManager.AddGroupModel(posse);
		PosseMemberInfo leader = new PosseMemberInfo(gm.playerModel);
		leader.Role = PosseMemberRole.Leader;
		leader.State = PosseMemberState.Normal;
		// CreatePosse and JoinPosse return 0 on success, and each member joins at level 12.
		Assert.Equal(0, posse.CreatePosse("leader", "We ride at dawn", PosseJoinType.Open, 30, "Rangers", leader, 10, "LOC_POSSE_JOIN_NOTIFICATION", 1));
		for (int i = 1; i <= members; i++)
			Assert.Equal(0, posse.JoinPosse("m" + i, "m" + i, "Member" + i, 12, "LOC_POSSE_JOIN_NOTIFICATION", 1));
		return posse;
	}

	[Fact]
	public void EachRoleMayDoOnlyWhatItsRankAllows()
	{
		// The four members start as plain members. The leader makes m1 a co-leader and m2 a
		// deputy, and refusals return -1.
		PosseModel posse = CreatePosse(4);
		Assert.Equal(0, posse.ModifyPosseMember("leader", PosseMemberRole.CoLeader, "m1", "", 2));
		Assert.Equal(0, posse.ModifyPosseMember("leader", PosseMemberRole.Deputy, "m2", "", 2));
		// A deputy promotes a member up to deputy, not further, and can't touch a co-leader.
		Assert.Equal(-1, posse.ModifyPosseMember("m2", PosseMemberRole.CoLeader, "m3", "", 3));
		// The deputy may not demote the co-leader, and the line above shows that it may not
		// promote anyone beyond deputy either.
		Assert.Equal(-1, posse.ModifyPosseMember("m2", PosseMemberRole.Member, "m1", "", 3));
		Assert.Equal(0, posse.ModifyPosseMember("m2", PosseMemberRole.Deputy, "m3", "", 3));
		// Only leaders and co-leaders edit the posse.
		Assert.Equal(-1, posse.ModifyPosse(gm.modelManager, "m2", "Deputies rule", PosseJoinType.Request, 30, null, 10, "", 4));
		// The co-leader's edit succeeds and switches the join type to Request, so the next joiner
		// is left waiting.
		Assert.Equal(0, posse.ModifyPosse(gm.modelManager, "m1", "Co-leaders rule", PosseJoinType.Request, 30, null, 10, "", 4));
		Assert.Equal(PosseJoinType.Request, posse.JoinType);
		// A plain member can't let a requester in; a deputy can.
		Assert.Equal(0, posse.JoinPosse("m5", "m5", "Member5", 12, "", 5));
		Assert.Equal(-1, posse.AcceptRequestToJoin("m4", "m5", "", 6));
		Assert.Equal(0, posse.AcceptRequestToJoin("m3", "m5", "", 6));
		Assert.True(posse.IsPosseMember("m5"));
		// A plain member neither bans nor removes another.
		Assert.Equal(-1, posse.BanPosseMember("m4", "m5", "", 6));
		// LeavePosse with another member's id removes that member, and a plain member is refused.
		Assert.Equal(-1, posse.LeavePosse("m4", "m5", "", 6));
		// Nobody removes a higher rank, and the leader leaves only when alone.
		Assert.Equal(-1, posse.LeavePosse("m1", "leader", "", 7));
		// Co-leader m1 cannot remove the leader. The leader cannot leave while others remain.
		Assert.Equal(-1, posse.LeavePosse("leader", "leader", "", 7));
		// Handing over the lead makes the old leader a co-leader.
		Assert.Equal(0, posse.ModifyPosseMember("leader", PosseMemberRole.Leader, "m1", "", 8));
		// Giving m1 the Leader role hands over the lead, and the old leader becomes a co-leader.
		Assert.True(posse.IsPosseLeader("m1"));
		Assert.Equal(PosseMemberRole.CoLeader, posse.GetRoleInPosse("leader"));
	}

	[Fact]
	public void PossePointsReachObjectiveTiersThatAreClaimedOnce()
	{
		PosseEventRewardData rewards = gm.gameEconomyData.PosseEventRewardData;
		// 99 points reach no tier, 100 and 299 reach tier 1, 300 reaches tier 2, and 5000 reaches
		// tier 3.
		Assert.Equal(new[] { 0, 1, 1, 2, 3 }, Array.ConvertAll(new[] { 99, 100, 299, 300, 5000 }, p => rewards.GetObjectiveTierByPoints("GoldObjective", p)));

		PosseModel posse = CreatePosse(1);
		gm.playerModel.SetPosseId(posse.Id);
		// Before any event has started, AddPoints returns -2.
		Assert.Equal(-2, posse.AddPoints(50, "leader", 2, ""));
		SetClock(new DateTime(2026, 12, 15, 12, 0, 0, DateTimeKind.Utc));
		// The player's and the posse's clocks are both set inside the event, so the command gives
		// the player an event and the posse starts the same one.
		posse.Created = new DateTime(2026, 12, 15, 12, 0, 0, DateTimeKind.Utc).AddMilliseconds(-posse.LifeTime);
		gm.modelManager.ExecuteCommand(new StartPosseEventCommand());
		PosseEventModel posseEvent = gm.playerModel.CurrentPosseEventModel;
		Assert.Equal(0, posse.StartPosseEvent(posseEvent.Name));
		Assert.Equal(0, posse.AddPoints(250, "leader", 3, ""));
		Assert.Equal(0, posse.AddPoints(100, "m1", 3, ""));
		// 250 plus 100 makes 350 in total, which is tier 2. The leader's latest points count only
		// the leader's 250.
		Assert.Equal(350, posse.GetPosseEventPoints(posseEvent.Name));
		Assert.Equal(250, posse.GetMember("leader").LatestPosseEventPoints);
		Assert.Equal(2, rewards.GetObjectiveTierByPoints("GoldObjective", posse.GetPosseEventPoints(posseEvent.Name)));

		int packs = SocialJobsTests.Packs(gm.playerModel, DeckName.TrainPackGR2);
		// Participation is set directly. Tier 2 then pays once, and a tier the total has not
		// reached gives NotEnoughPoints.
		posseEvent.Participated = true;
		Assert.Equal(DrillModelResult.OK, posseEvent.ClaimReward(2));
		Assert.Equal(DrillModelResult.Error, posseEvent.ClaimReward(2));
		Assert.Equal(DrillModelResult.NotEnoughPoints, posseEvent.ClaimReward(3));
		Assert.Equal(packs + 1, SocialJobsTests.Packs(gm.playerModel, DeckName.TrainPackGR2));
		// A tier refused for too few points pays once the posse reaches it.
		Assert.Equal(0, posse.AddPoints(5000, "leader", 4, ""));
		Assert.Equal(DrillModelResult.OK, posseEvent.ClaimReward(3));
		Assert.True(posseEvent.IsRewardClaimedForTier(3));
	}

	private static BaseModel.JsonCommand Json(GroupCommandBase command)
	{
		// The command travels as its serialized text plus its full type name, and
		// DeserializeGroupCommand uses both to rebuild it.
		return new BaseModel.JsonCommand { Command = GameManager.MessageSerializer.SerializeObject(command), Type = command.GetType().ToString() };
	}

	[Fact]
	public void GroupCommandsAreSentOnceAndAppliedAlikeOnEveryMembersClient()
	{
		// The posse has no members and takes players only by invite. The second client gets its
		// own player "m1" and a copy of the posse made by serializing, so the two clients hold
		// separate models.
		PosseModel posse = CreatePosse(0);
		posse.JoinType = PosseJoinType.Invite;
		gm.playerModel.SetPosseId(posse.Id);
		DrillModelManager invitee = new DrillModelManager(gm.gameEconomyData, new DefaultServerService());
		invitee.SetPlayer(new PlayerModel());
		invitee.Player.HashedId = "m1";
		invitee.AddGroupModel(GameManager.MessageSerializer.DeserializeObject<PosseModel>(GameManager.MessageSerializer.SerializeObject(posse)));
		int messages = posse.ChatMessages.Count;

		AddMemberToPosseCommand invite = new AddMemberToPosseCommand { SenderId = "leader", GroupId = posse.Id, JoinerId = "m1", JoinerName = "Doc", JoinerLevel = 12, Notification = "LOC_POSSE_JOIN_REQUESTED_NOTIFICATION" };
		AcceptPosseInviteCommand accept = new AcceptPosseInviteCommand { SenderId = "m1", GroupId = posse.Id, Notification = "LOC_POSSE_JOINED" };
		PosseChatCommand chat = new PosseChatCommand { SenderId = "m1", GroupId = posse.Id };
		chat.Message = new ChatMessage { PosseId = posse.Id, SenderId = "m1", SenderName = "Doc", Message = "Howdy", SendTime = 5 };
		// Sending only forwards a command, and only in the sender's own name.
		RequestGroupCommand request = new RequestGroupCommand { Command = Json(chat) };
		// The chat is in m1's name, so the leader's manager returns NotSender and m1's manager
		// returns OK. Sending changes neither chat.
		Assert.Equal(DrillModelResult.NotSender, Execute(gm.modelManager, request));
		Assert.Equal(DrillModelResult.OK, Execute(invitee, request));
		Assert.Equal(messages, posse.ChatMessages.Count);

		// The server hands each command back to every client, which applies it to its copy.
		foreach (BaseModel.JsonCommand json in new[] { Json(invite), Json(accept), Json(chat) })
		{
			// Each command is applied to both clients in the order invite, accept, chat, the way
			// every client would receive it from the server.
			foreach (DrillModelManager client in new[] { gm.modelManager, invitee })
				client.DeserializeGroupCommand(json.Type, json.Command).Execute(client);
		}
		PosseModel copy = (PosseModel)invitee.GetGroupModel(posse.Id);
		Assert.True(posse.IsPosseMember("m1"));
		// Both copies must serialize to the same members and the same chat. The message must
		// appear once, and it counts as the leader's one unread line from time 0.
		Assert.Equal(GameManager.MessageSerializer.SerializeObject(posse.PosseMembers), GameManager.MessageSerializer.SerializeObject(copy.PosseMembers));
		Assert.Equal(GameManager.MessageSerializer.SerializeObject(posse.ChatMessages), GameManager.MessageSerializer.SerializeObject(copy.ChatMessages));
		Assert.Single(posse.ChatMessages.FindAll(m => m.Message == "Howdy"));
		Assert.Equal(1, posse.GetUnreadChatAmount("leader", 0));
	}
}
