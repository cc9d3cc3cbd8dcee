/*
 * Command that lets two runs of a raid compare their state. The constructor records counts of
 * living attackers, defenders and buildings. Execute computes checksums over every character of
 * the visited town: a client stores them in the command, and other modes compare them with the
 * stored values. A type-sum mismatch fails with MismatchAttackers, a hit point mismatch flags a
 * desync, and a position mismatch only logs. The three counts are then compared, and each mismatch
 * flags a desync.
 */
using BaseModel;

namespace WestModel
{
    public class VerifyRaidCommand : ModelCommand
    {
        /// <summary>
        /// Counted once, when the command is built from a town; characters and buildings with zero
        /// hit points are left out.
        /// </summary>
        public int NumAttackers;
        public int NumDefenders;
        public int NumBuildings;
        /// <summary>
        /// These three sums are filled in by Execute in client mode and checked against in any
        /// other mode.
        /// </summary>
        public int TypeSum;
        public int HpSum;
        public long PositionSum;

        public VerifyRaidCommand()
        {
        }

        public VerifyRaidCommand(TownModel town)
            : base(town)
        {
            this.NumAttackers = GetNumCharacters(town, true);
            this.NumDefenders = GetNumCharacters(town, false);
            this.NumBuildings = GetNumBuildings(town);
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = manager as DrillModelManager;

            DrillModelManager visitManager = drillManager.VisitManager;
            TownModel town = visitManager.GetModel<TownModel>(this.ModelId);

            int localTypeSum = 0;
            int localHpSum = 0;
            long localPositionSum = 0;

            for (int i = 0; i < town.Characters.Count; i++)
            {

                CharacterModel character = town.Characters[i];
                // Type and level are simply added, so type 2 at level 3 contributes 5. Unlike the
                // counts, these sums include dead characters.
                localTypeSum += (int)character.Type + character.Level;
                localHpSum += character.HitPoints;

                // Coordinates go through double into FixedPoint, and the raw Value integers are
                // summed, so the comparison works on fixed-point integers rather than floats.
                FixedVec2 position = new FixedVec2((FixedPoint)(double)character.GridPosition.x, (FixedPoint)(double)character.GridPosition.y);
                localPositionSum += position.X.Value + position.Y.Value;
            }

            if (drillManager.Mode == ModelManagerMode.Client)
            {
                this.TypeSum = localTypeSum;
                this.HpSum = localHpSum;
                this.PositionSum = localPositionSum;
            }
            else
            {
                if (this.TypeSum != localTypeSum)
                {
                    drillManager.Debug.LogWarning("TypeSum mismatch " + this.TypeSum + " " + localTypeSum);
                    // Returning here skips the hit point, position and count checks below.
                    return new DrillModelCommandRespond(this, DrillModelResult.MismatchAttackers);
                }
                if (this.HpSum != localHpSum)
                {
                    drillManager.Debug.LogWarning("HpSum mismatch " + this.HpSum + " " + localHpSum);
                    drillManager.RaidLogic.DesyncDetected = true;
                }
                if (this.PositionSum != localPositionSum)
                {
                    // The logged difference is the stored sum minus the local one.
                    long diff = this.PositionSum - localPositionSum;
                    drillManager.Debug.LogWarning("PositionSum mismatch " + diff);
                }
            }

            DrillModelResult result = DrillModelResult.OK;

            if (GetNumCharacters(town, true) != this.NumAttackers)
            {
                drillManager.Debug.LogWarning("attackers mismatch");
                drillManager.RaidLogic.DesyncDetected = true;
            }
            if (GetNumCharacters(town, false) != this.NumDefenders)
            {
                drillManager.Debug.LogWarning("defenders mismatch");
                drillManager.RaidLogic.DesyncDetected = true;
            }
            if (GetNumBuildings(town) != this.NumBuildings)
            {
                drillManager.Debug.LogWarning("buildings mismatch");
                drillManager.RaidLogic.DesyncDetected = true;
            }

            return new DrillModelCommandRespond(this, result);
        }

        protected int GetNumCharacters(TownModel town, bool attacker)
        {
            int numCharacters = 0;
            for (int i = 0; i < town.Characters.Count; i++)
            {
                CharacterModel character = town.Characters[i];
                // A character with zero hit points counts as dead and is skipped on both sides.
                if (character.HitPoints == 0)
                {
                    continue;
                }
                if (character.Attacker == attacker)
                {
                    numCharacters++;
                }
            }
            return numCharacters;
        }

        protected int GetNumBuildings(TownModel town)
        {
            int numBuildings = 0;
            for (int i = 0; i < town.Buildings.Count; i++)
            {
                BuildingModel building = town.Buildings[i];
                if (building.HitPoints == 0)
                {
                    continue;
                }
                numBuildings++;
            }
            return numBuildings;
        }
    }
}
