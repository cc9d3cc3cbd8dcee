/*
 * Spawns a character of the given type into the town named by the model id, as attacker or
 * defender, and can strip its damage; it always returns OK.
 */
using BaseModel;

namespace WestModel
{
    public class SpawnCharacterCommand : ModelCommand
    {
        public SpawnCharacterCommand()
        {
        }

        public SpawnCharacterCommand(TownModel town)
            : base(town)
        {
        }

        public GridPosition GridPosition { get; set; }
        public CharacterType CharacterType { get; set; }
        public int Level { get; set; }
        public bool Attacker { get; set; }
        public bool DisableDamage { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            TownModel town = manager.GetModel<TownModel>(ModelId);
            CharacterModel character = town.SpawnCharacter(CharacterType, 1, GridPosition, Attacker, 0, false, null);

            if (DisableDamage)
            {
                // Applies a boost equal to the weapon's damage per second negated, so a rate of 25
                // gets a boost of -25.
                character.Weapon.SetBoost(-character.Weapon.DamagePerSecond);
            }

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
