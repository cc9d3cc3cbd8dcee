/*
 * Applies a batch of tutorial progress updates to the player's tutorial model in one command. Each
 * field acts as a one-way switch: a set flag, a non-zero step or a positive session number is
 * copied onto the model, while false or zero leaves the stored value alone, and apart from
 * InPremium no flag is cleared here. Some switches have side effects, such as finishing the
 * recruit cooldown, swapping a Gunslinger card, granting railroad steel or sending analytics
 * events through SendAnalyticsEvent.
 */
using BaseModel;

namespace WestModel
{
    public class SetTutorialStepCommand : ModelCommand
    {
        /// <summary>
        /// Zero means no step change; any other value, including a negative one, is passed to
        /// SetStep.
        /// </summary>
        public int Step;
        /// <summary>
        /// Dotted step label; the text before the first dot is reported as the step id, e.g. 12.3
        /// gives 12.
        /// </summary>
        public string AnalyticsStep;
        public bool PVECompleted;
        public bool DeploymentPointsCompleted;
        public bool CampsCompleted;
        public bool PremiumDeckCompleted;
        public bool InPremiumDeck;
        public bool RallyCompleted;
        public bool PonyExpressCompleted;
        /// <summary>
        /// Session numbers are stored only when greater than zero.
        /// </summary>
        public int FortRemindedSession;
        public int PonyRemindedSession;
        public bool MergeAllowed;
        public bool PVPIntroduced;
        public bool MergeWarning;
        public bool IntroduceTownRaided;
        public bool TrainStationTeased { get; set; }
        public bool TrainStationIntroduced { get; set; }
        public bool RailRoadIntroStarted { get; set; }
        public bool RailRoadIntroduced { get; set; }
        public bool RaidSiteIntroduced { get; set; }
        public bool EventsIntroduced { get; set; }
        public bool PossesIntroduced { get; set; }

        public SetTutorialStepCommand()
        {
        }

        public SetTutorialStepCommand(TutorialModel tutorial)
            : base(tutorial)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;
            // The tutorial is taken from the manager's player, not looked up by the command's
            // model id.
            TutorialModel tutorial = manager2.Player.Tutorial;

            if (Step != 0)
            {
                tutorial.SetStep(Step);
            }

            // Only a label that sorts after the stored one is kept, so replayed or older steps
            // send no event. The comparison is on strings, not numbers, so 10.1 sorts before 9.1.
            // A null stored label counts as lowest, so the first non-null label is accepted.
            if (AnalyticsStep != null && AnalyticsStep.CompareTo(tutorial.AnalyticsStep) > 0)
            {
                tutorial.AnalyticsStep = AnalyticsStep;

                if (manager2.Analytics != null)
                {
                    System.Collections.Generic.Dictionary<string, string> eventParameters =
                        new System.Collections.Generic.Dictionary<string, string>();
                    eventParameters.Add("tutorial_step", AnalyticsStep);
                    int dotPosIndex = AnalyticsStep.IndexOf('.');

                    // A dot at position zero, or no dot at all, leaves out the step id parameter.
                    if (dotPosIndex > 0)
                    {
                        eventParameters.Add("tutorial_step_id", AnalyticsStep.Substring(0, dotPosIndex));
                    }

                    manager2.Analytics.CreateEvent("tutorial", eventParameters);
                }
            }

            if (PVECompleted)
            {
                tutorial.PVECompleted = true;
                // Every command with this flag set finishes the recruit cooldown and sends the
                // completion event again; nothing checks whether PVE was already completed.
                tutorial.Player.Recruit.FinishCooldown(false);

                if (manager2.Analytics != null)
                {
                    manager2.Analytics.CreateEvent("tutorial_completed_1",
                        new System.Collections.Generic.Dictionary<string, string>());
                }
            }

            if (PVPIntroduced)
            {
                tutorial.PVPIntroduced = true;
            }

            if (PonyExpressCompleted)
            {
                tutorial.PonyExpressCompleted = true;
            }

            if (DeploymentPointsCompleted)
            {
                tutorial.DeploymentPointsCompleted = true;
            }

            // Completing the premium deck also leaves premium mode; since InPremiumDeck is checked
            // afterwards, a command with both flags ends with InPremium true.
            if (PremiumDeckCompleted)
            {
                tutorial.InPremium = false;
                tutorial.PremiumDeckCompleted = true;
            }

            if (InPremiumDeck)
            {
                tutorial.InPremium = true;
            }

            if (CampsCompleted)
            {
                tutorial.CampsCompleted = true;
            }

            if (RallyCompleted)
            {
                tutorial.RallyCompleted = true;
            }

            if (FortRemindedSession > 0)
            {
                tutorial.FortRemindedSession = FortRemindedSession;
            }

            if (PonyRemindedSession > 0)
            {
                tutorial.PonyRemindedSession = PonyRemindedSession;
            }

            // The stored MergeAllowed check makes the card swap happen once; a later command with
            // the flag set finds merging already allowed and skips it.
            if (!tutorial.Player.MergeAllowed && MergeAllowed)
            {
                // Give user with a level 1 Gunslinger a free level 2.
                tutorial.Player.MergeAllowed = true;
                tutorial.Player.Troops.RemoveCard(CardData.GetId(CardName.Gunslinger, 1));
                tutorial.Player.Troops.AddCard(CardData.GetId(CardName.Gunslinger, 2), CardSource.Merge);
            }

            if (MergeWarning)
            {
                tutorial.MergeWarningCompleted = true;
            }

            if (IntroduceTownRaided)
            {
                tutorial.TownRaidIntroduced = true;
            }

            if (TrainStationTeased)
            {
                tutorial.TrainStationTeased = true;
            }

            if (TrainStationIntroduced)
            {
                tutorial.TrainStationIntroduced = true;
                SendAnalyticsEvent(manager2, "tutorial_train_station_introduced");
            }

            // Steel is given each time this flag arrives before the railroad intro is marked done;
            // if the same command also sets RailRoadIntroduced, the grant still happens because
            // that flag is set further down.
            if (RailRoadIntroStarted && !tutorial.RailRoadIntroduced)
            {
                tutorial.GiveStartSteelForRailroad();
            }

            if (RailRoadIntroduced)
            {
                tutorial.RailRoadIntroduced = true;
                SendAnalyticsEvent(manager2, "tutorial_railroad_introduced");
            }

            if (RaidSiteIntroduced)
            {
                tutorial.RaidSiteIntroduced = true;
                SendAnalyticsEvent(manager2, "tutorial_raidsite_introduced");
            }

            if (EventsIntroduced)
            {
                tutorial.EventsIntroduced = true;
                SendAnalyticsEvent(manager2, "tutorial_events_introduced");
            }

            if (PossesIntroduced)
            {
                tutorial.PossesIntroduced = true;
                SendAnalyticsEvent(manager2, "tutorial_posses_introduced");
            }

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }

        /// <summary>
        /// Sends a named tutorial event with the player's XP level and wanted score when analytics
        /// is attached, and does nothing otherwise.
        /// </summary>
        private void SendAnalyticsEvent(DrillModelManager dmm, string name)
        {
            if (dmm.Analytics != null)
            {
                PlayerModel player = dmm.Player;
                System.Collections.Generic.Dictionary<string, string> parameters =
                    new System.Collections.Generic.Dictionary<string, string>();
                parameters.Add("player_xp_level", player.Level.ToString());
                parameters.Add("wanted_score", player.Score.ToString());
                dmm.Analytics.CreateEvent(name, parameters);
            }
        }
    }
}
