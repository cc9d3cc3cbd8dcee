/*
 * Holds per-level character stats for training cost, combat ranges, damage timing and
 * requirements, plus vegetation definitions with removal cost, bonus and a grid size; neither type
 * has behavior beyond the vegetation constructor.
 */
using System;
using UnityEngine;

namespace WestModel
{
    public class CharacterLevelData
    {
        public int CostCoins { get; set; }
        public int CostGoods { get; set; }
        public int TrainingTime { get; set; }
        public int HitPoints { get; set; }
        public int SherrifsOfficeLevelRequired { get; set; }
        public int AttackRange { get; set; }
        public int MinAttackRange { get; set; }
        public int ChaseRange { get; set; }
        public int DamagePerSecond { get; set; }
        public float DamageInterval { get; set; }
        public float FirstDamageInterval { get; set; }
        public float DamageRadius { get; set; }
        public float DamageAccuracy { get; set; }
        public float DamageArc { get; set; }
        public bool IsBallistic { get; set; }
        public int PartyTime { get; set; }
        public float Defense { get; set; }
        public int FortLevelRequired { get; set; }
        public int DeployAmount { get; set; }
        public int GfxLevel { get; set; }
        /// <summary>
        /// Xp is declared as a public field, while the other members here are auto-properties.
        /// </summary>
        public int Xp;
    }

    public class VegetationData
    {
        public VegetationType Type { get; set; }
        public GridSize GridSize { get; set; }
        public CurrencyType CostType { get; set; }
        public int Cost { get; set; }
        public int RemoveTime { get; set; }
        public CurrencyType BonusType { get; set; }
        public int Bonus { get; set; }
        public float DistanceMultiplier { get; set; }

        /// <summary>
        /// Creates the GridSize up front, so GridSize is non-null from construction.
        /// </summary>
        public VegetationData()
        {
            GridSize = new GridSize();
        }
    }
}
