/*
 * Replays a recorded list of battle actions against a defender's town. Start resets the state,
 * takes the manager's current time as the raid start and pacifies the defender's characters and
 * building guards. Tick then runs, in order, each action whose recorded time the elapsed raid time
 * has reached, until the list runs out or StopReplay is called. Deploy and Action entries execute
 * their commands on the manager, while an EndRaid entry only sets ReplayCompleted.
 */
namespace WestModel
{
    using System;

    using BaseModel;

    using UnityEngine;

    public class ReplayLogic
    {
        protected DrillModelManager Manager;
        protected PlayerModel Attacker;
        protected PlayerModel Defender;
       
        /// <summary>
        /// JSON with the state where the attack should start
        /// </summary>
        public string AttackTargetStartStateJson;

        /// <summary>
        /// Attack started on server at this time (outside of raid)
        /// </summary>
        public long AttackTargetStartTickTime;

        protected BattleAction currentAction;
        protected int currentIndex;

        public bool ReplayCompleted;

        protected bool noMoreActions;

        /// <summary>
        /// Game time when the raid starts (inside of raid, 0 = start)
        /// </summary>
        public long StartTime;

        public bool ReplayDialogShown;

        public bool EndStarted;

        /// <summary>
        /// Attacker and defender are taken from the manager at construction, so PacifyTroops acts
        /// on the visited player present at that moment.
        /// </summary>
        public ReplayLogic(DrillModelManager manager, string dictionaryJSON, long deltaTime)
        {
            Manager = manager;
            AttackTargetStartStateJson = dictionaryJSON;
            AttackTargetStartTickTime = deltaTime;
            Attacker = manager.Player;
            Defender = manager.VisitManager.Player;
        }

        public void Start()
        {
            EndStarted = false;
            ReplayDialogShown = false;
            ReplayCompleted = false;
            noMoreActions = false;
            currentIndex = 0;
            StartTime = Manager.Time;
            // Requires at least one recorded action, since the first is read without a count
            // check.
            currentAction = Manager.ReplayData.BattleActions[currentIndex];
            PacifyTroops();
        }

        public void StopReplay()
        {
            noMoreActions = true;
            PacifyTroops();
        }
        public void Tick(long deltaTime)
        {
            if (noMoreActions)
            {
                return;
            }
            // Loops so that several actions due in one tick all run. For example, with start 1000,
            // current time 1600 and actions at 200 and 500, both run, while one at 700 waits.
            while (Manager.Time - StartTime >= currentAction.BattleActionTime)
            {
                Manager.Debug.Log(" ActionTime:" + currentAction.BattleActionTime + " CurrentRaidTime:"
                        + (Manager.Time - StartTime));
                if (currentAction.CommandType == BattleAction.BattleActionType.Deploy)
                {
                    currentAction.DeployTroopsCommand.Execute(Manager);
                }
                else if (currentAction.CommandType == BattleAction.BattleActionType.Action)
                {
                    currentAction.UseBattleActionCommand.Execute(Manager);
                }
                else if (currentAction.CommandType == BattleAction.BattleActionType.EndRaid)
                {
                    // EndRaid does not leave the loop, so later actions still run if they are due.
                    this.ReplayCompleted = true;
                    this.Manager.Debug.Log("Player ended the raid");
                }
                else
                {
                    Manager.Debug.LogError("Unknown command");
                }

                currentIndex++;
                if (currentIndex < Manager.ReplayData.BattleActions.Count)
                {
                    currentAction = Manager.ReplayData.BattleActions[currentIndex];
                }
                else
                {
                    // Once the last action has run, every later Tick returns at once.
                    noMoreActions = true;
                    break;
                }
            }
        }


        /// <summary>
        /// Sets each defender character and each building guard to pacified; nothing in this class
        /// turns that off again.
        /// </summary>
        private void PacifyTroops()
        {
            for (int i = 0; i < Defender.Town.Characters.Count; i++)
            {
                Defender.Town.Characters[i].CharacterController.Logic.SetPacified(true);
            }
            for (int i = 0; i < Defender.Town.Buildings.Count; i++)
            {
                BuildingModel bm = Defender.Town.Buildings[i];
                if (bm.Guard != null)
                {
                    bm.Guard.CharacterController.Logic.SetPacified(true);
                }
            }
        }

    }
}
