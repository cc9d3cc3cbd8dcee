/*
 * Drives a barrel that rolls toward its attack target and destroys itself once it stops.
 * OnAttackTarget sends it to a destination chosen by RollToTarget. TickMove then waits until the
 * controller stops moving, switches to the attack state and sets the barrel's hit points to zero.
 */
using System;

namespace WestModel
{
    public class BarrelControllerLogic : ControllerLogic
    {
        public BarrelControllerLogic(CharacterControllerModel controller)
            : base(controller)
        {
            this.moveDirectly = true;
        }

        public override void TickMove(long deltaTime)
        {
            if (!this.controller.Moving)
            {
                this.controller.SetState(CharacterState.Attack);
                this.character.SetHitPoints(0);
            }
        }

        public override void OnAttackTarget(bool force)
        {
            this.RollToTarget();
        }

        protected void RollToTarget()
        {
            TownObjectModel target = controller.AttackTarget;
            GridPosition destination;
            if (target is BuildingModel)
            {
                GridPosition position = new GridPosition(target.GridPosition);
                GridSize size = target.GridSize;

                // For a building, the barrel's own position is clamped into the footprint shrunk
                // by 0.49 on each side. The barrel therefore stops at the nearest point just
                // inside the building. For example, a building at x=10 with size 3 gives x=10.49
                // for a barrel at x=5 and x=12.51 for one at x=20.
                const float Offset = 0.49f;

                destination = new GridPosition(this.character.GridPosition);
                destination.x = Math.Max(destination.x, position.x + Offset);
                destination.x = Math.Min(destination.x, position.x + size.x - Offset);
                destination.y = Math.Max(destination.y, position.y + Offset);
                destination.y = Math.Min(destination.y, position.y + size.y - Offset);
            }
            else
            {
                // Other targets are approached at their exact grid position.
                destination = target.GridPosition;
            }

            this.controller.MoveTo(destination, this.moveDirectly);
        }
    }
}
