/*
 * While the character is idle on the attacking side, it spawns one barrel aimed at the nearest
 * building, or at the nearest character when no building is found. On a later idle tick it removes
 * itself by dropping its hit points to zero. The SpawnedBarrel flag separates these two steps.
 */
namespace WestModel
{
    public class BarrelRollerControllerLogic : ControllerLogic
    {
        /// <summary>
        /// Set only once a barrel is actually spawned. If no target is found it stays false, and
        /// the next idle tick tries again.
        /// </summary>
        protected bool SpawnedBarrel;

        public BarrelRollerControllerLogic(CharacterControllerModel controller)
            : base(controller)
        {
        }

        public override void TickIdle(long deltaTime)
        {
            if (this.character.Attacker)
            {
                if (!this.SpawnedBarrel)
                {
                    this.SpawnBarrel();
                }
                else
                {
                    this.character.SetHitPoints(0);
                }
            }
        }

        protected void SpawnBarrel()
        {
            TownObjectModel target = FindNearestBuilding(this.character.GridPosition, float.MaxValue, false);
            if (target == null)
            {
                target = FindNearestCharacter(this.character.GridPosition, float.MaxValue, 0, !this.character.Attacker, false);
            }

            if (target != null)
            {
                this.controller.SetAttackTarget(target, true, 0L, 0L);

                // The barrel starts at the roller's position and level, on the same side, and is
                // given the same target as the roller.
                CharacterModel barrel = this.character.Town.SpawnCharacter(
                    CharacterType.Barrel, this.character.Level, this.character.GridPosition, this.character.Attacker,
                    0, false, null);
                barrel.CharacterController.SetAttackTarget(target, true, 0L, 0L);

                this.SpawnedBarrel = true;
            }
        }
    }
}
