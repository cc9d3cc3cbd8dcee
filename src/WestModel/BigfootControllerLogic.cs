/*
 * Troop logic whose damage reaction and enemy checks do nothing while the character is an
 * attacker. On the defending side, each of the three overrides passes straight through to the
 * TroopControllerLogic behaviour.
 */
namespace WestModel
{
    public class BigfootControllerLogic : TroopControllerLogic
    {
        public BigfootControllerLogic(CharacterControllerModel controller) : base(controller)
        {
        }

        protected override void OnTakeDamage(DamageInfo info)
        {
            if (this.character.Attacker)
            {
                return;
            }

            base.OnTakeDamage(info);
        }

        protected override void CheckPrioritizedEnemyWithinCircle(GridPosition center, float radius)
        {
            if (this.character.Attacker)
            {
                return;
            }

            base.CheckPrioritizedEnemyWithinCircle(center, radius);
        }

        protected override void CheckEnemy(float range)
        {
            if (this.character.Attacker)
            {
                return;
            }

            base.CheckEnemy(range);
        }
    }
}
