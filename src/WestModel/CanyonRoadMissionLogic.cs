/*
 * Scripts a guided raid mission as six steps taken in the order of the steps array. It waits for
 * the first troop deployment and sends attackers at the roadblock, spawns outlaw waves as the
 * roadblock and the first outlaw fall, and ends with the camp. Polling steps test a condition on
 * each call and call CompleteStep once it holds. Event steps subscribe a handler to town or camp
 * changes; the handler removes itself and completes the step.
 */
using BaseModel;

namespace WestModel
{
    public class CanyonRoadMissionLogic : MissionLogic
    {
        protected int delay;
        /// <summary>
        /// Outlaws appear at a spawn cell and walk to the matching target cell, one pair for the
        /// road and one for the camp.
        /// </summary>
        protected GridPosition outlawRoadSpawnPosition = new GridPosition(17, 23);
        protected GridPosition outlawRoadPosition = new GridPosition(15, 20);
        protected GridPosition outlawCampSpawnPosition = new GridPosition(22, 33);
        protected GridPosition outlawCampPosition = new GridPosition(15, 31);

        public CanyonRoadMissionLogic(TownModel town) : base(town)
        {
            steps = new MissionStepHandler[]
            {
                WaitDeployTroops, // Wait until player deploys the gunslinger
                WaitDestroyRoadblocks,
                WaitDestroyFirstOutlaw,
                WaitDestroyOutlaws,
                WaitDamageCamp,
                WaitDestroyCamp
            };
        }

        /// <summary>
        /// onChange is declared before the lambda so the lambda can unsubscribe itself. Each new
        /// character is told to idle where it stands. When exactly one gunslinger card is still
        /// available, every attacker is sent at the first roadblock and the step ends.
        /// </summary>
        protected bool WaitDeployTroops(long deltaTime)
        {
            ModelChangeEventHandler onChange = null;
            onChange = (model, changed, args) =>
            {
                if(changed == "characters")
                {
                    CharacterModel character = args as CharacterModel;
                    character.CharacterController.SetIdleTarget(character.GridPosition);
                    if(town.Player.Attacker.Troops.GetAvailableTroopAmount(CardData.GetId(CardName.Gunslinger, 0)) == 1) // this is when the player starts with 1 gunslinger in queue
                    {
                        BuildingModel roadblock = town.GetBuilding(BuildingType.Roadblock);
                        for(int i = 0; i < town.Characters.Count; ++i)
                        {
                            CharacterModel characterModel = town.Characters[i];
                            if(characterModel.Attacker)
                            {
                                characterModel.CharacterController.SetAttackTarget(roadblock, true);
                            }
                        }
                        town.Changed -= onChange;
                        CompleteStep();
                    }
                }
            };
            town.Changed += onChange;
            return false;
        }

        /// <summary>
        /// Once the roadblock is gone, three outlaws spawn at the road spawn cell and head for the
        /// road position.
        /// </summary>
        protected bool WaitDestroyRoadblocks(long deltaTime)
        {
            if(BuildingDestroyed(BuildingType.Roadblock))
            {
                for(int i = 0; i < 3; ++i)
                {
                    CharacterModel character = town.SpawnCharacter(CharacterType.Outlaw, 1, outlawRoadSpawnPosition, false);
                    character.CharacterController.SetMoveTarget(outlawRoadPosition);
                }
                CompleteStep();
            }
            return true;
        }

        /// <summary>
        /// The first outlaw reported at zero hit points brings two more road outlaws.
        /// </summary>
        protected bool WaitDestroyFirstOutlaw(long deltaTime)
        {
            ModelChangeEventHandler onChange = null;
            onChange = (model, changed, args) =>
            {
                if(changed == "characters")
                {
                    CharacterModel character = args as CharacterModel;
                    if(character.Type == CharacterType.Outlaw && character.HitPoints == 0)
                    {
                        for(int i = 0; i < 2; ++i)
                        {
                            CharacterModel outlaw = town.SpawnCharacter(CharacterType.Outlaw, 1, outlawRoadSpawnPosition, false);
                            outlaw.CharacterController.SetMoveTarget(outlawRoadPosition);
                        }
                        town.Changed -= onChange;
                        CompleteStep();
                    }
                }
            };
            town.Changed += onChange;
            return false;
        }

        /// <summary>
        /// Completes once CharacterDestroyed reports the outlaws gone.
        /// </summary>
        protected bool WaitDestroyOutlaws(long deltaTime)
        {
            if(CharacterDestroyed(CharacterType.Outlaw))
            {
                CompleteStep();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any hit-point notice from the camp spawns one outlaw that heads for the camp position; a
        /// Camp must exist in the town.
        /// </summary>
        protected bool WaitDamageCamp(long deltaTime)
        {
            BuildingModel camp = town.GetBuilding(BuildingType.Camp);

            ModelChangeEventHandler onChange = null;
            onChange = (model, changed, args) =>
            {
                if(changed == "hitpoints")
                {
                    for(int i = 0; i < 1; ++i)
                    {
                        CharacterModel outlaw = town.SpawnCharacter(CharacterType.Outlaw, 1, outlawCampSpawnPosition, false);
                        outlaw.CharacterController.SetMoveTarget(outlawCampPosition);
                    }
                    camp.Changed -= onChange;
                    CompleteStep();
                }
            };
            camp.Changed += onChange;

            return false;
        }

        /// <summary>
        /// Final step: the mission's last CompleteStep comes when the camp is destroyed.
        /// </summary>
        protected bool WaitDestroyCamp(long deltaTime)
        {
            if(BuildingDestroyed(BuildingType.Camp))
            {
                CompleteStep();
                return false;
            }
            return true;
        }
	}
}
