/*
 * Drives client views over frames in a town built by GameTest.CreateTown. A confirmation whose OK
 * handler runs a SetNameCommand, a DeployAnim whose completion callback adds a character, and the
 * name prompt are each checked through the player or town model. Each test asserts the model state
 * before the decisive click or frames as well as after, so the change must come from the handler
 * and not from setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WestModel;
using Xunit;
using static Scene;

/// <summary>
/// First-commit views driven frame by frame on the engine stand-in, without a scene: a popup, the
/// deploy animation and the name prompt, each reaching the model through its real handlers.
/// </summary>
public class ClientViewTests : GameTest
{
	[Fact]
	public void ConfirmationOkRunsCommandAndClosesAfterFade()
	{
		TownView townView;
		TownHUD hud = CreateTown(out townView);
		Clickable ok = AddConfirmation(hud);
		GameObject popup = hud.confirmation.gameObject;
		Assert.False(popup.activeSelf);

		hud.CreateDialog("Rename", "Rename the player?", delegate(GUIEventTarget target, string eventType) {
			SetNameCommand command = new SetNameCommand(gm.playerModel);
			command.Name = "Confirmed";
			gm.modelManager.ExecuteCommand(command);
		}, null);
		Assert.True(hud.confirmation.isOpen);
		Assert.True(popup.activeSelf);
		Assert.True(gm.HasOpenMenus(typeof(Confirmation)));
		// The opening needs frames to finish: the test expects Active only after these 15.
		FrameLoop.Run(15);
		Assert.True(hud.confirmation.Active);

		Click(ok);

		Assert.Equal("Confirmed", gm.playerModel.Name);
		Assert.False(hud.confirmation.isOpen);
		// Right after the click the dialog is no longer open but its object stays active while it
		// fades. Only after 15 more frames is the object inactive, the fade over and the menu gone
		// from HasOpenMenus.
		Assert.True(popup.activeSelf);
		FrameLoop.Run(15);
		Assert.False(popup.activeSelf);
		Assert.False(hud.confirmation.fading);
		Assert.False(gm.HasOpenMenus(typeof(Confirmation)));
	}

	[Fact]
	public void DeployAnimCompletionDeploysTroopThroughTownView()
	{
		TownView townView;
		CreateTown(out townView);
		TownModel town = gm.playerModel.Town;
		townView.SetModel(town);
		town.InRaid = true;
		town.DeploymentStarted = true;
		TroopsModel troops = gm.playerModel.Troops;
		string cardId = CardData.GetId(CardName.Gunslinger, CardRank.Rank1);
		Assert.Equal(DrillModelResult.OK, troops.AddCard(cardId, CardSource.Start));
		// A raid starts with deployment points; reserving and deploying spend them.
		troops.DeploymentPoints = 100;
		troops.ReservedDeploymentPoints = 100;
		int available = troops.GetAvailableTroopAmount(cardId);
		int characters = town.Characters.Count;
		List<TroopCard> cards = troops.ReserveTroopsByCharacterType(CharacterType.Gunslinger);
		Assert.NotEmpty(cards);
		// Targets the first deployment area when the town has one, otherwise cell (1, 1).
		GridPosition target = town.DeploymentAreas != null && town.DeploymentAreas.Count > 0 ? new GridPosition(town.DeploymentAreas[0].Position) : new GridPosition(1, 1);

		DeployAnim anim = new GameObject("DeployAnim").AddComponent<DeployAnim>();
		anim.StartAnimation(Vector3.zero, new Vector3(100f, -50f, 0f), cards[0], 0.2f, target, townView.OnDeployAnimComplete);
		// After 5 frames the animation is still running, so neither the character count nor the
		// available troops may have changed; after 30 more frames the callback has deployed
		// exactly one troop and destroyed the animation object.
		FrameLoop.Run(5);
		Assert.Equal(characters, town.Characters.Count);
		Assert.Equal(available, troops.GetAvailableTroopAmount(cardId));

		FrameLoop.Run(30);

		Assert.Equal(characters + 1, town.Characters.Count);
		Assert.Equal(available - 1, troops.GetAvailableTroopAmount(cardId));
		Assert.Null(GameObject.Find("DeployAnim"));
	}

	[Fact]
	public void InputDialogHandsEnteredNameToSetNameCommand()
	{
		TownView townView;
		TownHUD hud = CreateTown(out townView);
		InputDialog dialog = CreateNamePrompt(hud);
		Assert.True(dialog.isOpen);
		Assert.Equal(gm.playerModel.Name, dialog.inputText.text);

		// The padding checks that the prompt trims before building the command: "  Calamity  "
		// must be stored as "Calamity".
		dialog.inputText.text = "  Calamity  ";
		Click(dialog.clickableOK);

		Assert.Equal("Calamity", gm.playerModel.Name);
		Assert.False(dialog.isOpen);
	}

	[Fact]
	public void InputDialogRefusesEmptyName()
	{
		TownView townView;
		TownHUD hud = CreateTown(out townView);
		InputDialog dialog = CreateNamePrompt(hud);
		string name = gm.playerModel.Name;

		// Whitespace alone trims to an empty name and is refused: the old name stays, the dialog
		// stays open and the notification shows one of the two invalid-name texts.
		dialog.inputText.text = "   ";
		Click(dialog.clickableOK);

		Assert.Equal(name, gm.playerModel.Name);
		Assert.True(dialog.isOpen);
		Assert.True(hud.labelNotification.gameObject.activeSelf);
		Assert.Contains(hud.labelNotification.text, new[] { LocalizationManager.GetText("LOC_INVALID_NAME"), LocalizationManager.GetText("LOC_INVALID_NAME_LENGTH") });
	}
}
