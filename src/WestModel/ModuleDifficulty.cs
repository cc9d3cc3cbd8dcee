/*
 * Stores, per player level, which module ids are covered and an int level per unit type. The unit
 * type names are held once in UnitTypes, and the numbers sit in each entry's Levels at matching
 * positions. Lookups find the first entry for a player level, then map a building or character
 * type to its slot.
 */
using System;
using System.Collections.Generic;
using BaseModel.JSONUtility;

namespace WestModel
{
    public class ModuleDifficulty
    {
        public List<ModuleDifficultyData> DifficultyData { get; set; }

        public string[] UnitTypes { get; set; }

        public ModuleDifficulty()
        {
            DifficultyData = new List<ModuleDifficultyData>();
        }

        /// <summary>
        /// Returns the first entry with that exact PlayerLevel, ignoring module ids; null if none.
        /// </summary>
        public ModuleDifficultyData GetDifficultyData(int playerLevel)
        {
            for (int i = 0; i < DifficultyData.Count; ++i)
            {
                if (DifficultyData[i].PlayerLevel == playerLevel)
                {
                    return DifficultyData[i];
                }
            }

            return null;
        }

        /// <summary>
        /// True when any entry for the player level lists the module id; entries with null
        /// ModuleIds are skipped instead of throwing.
        /// </summary>
        public bool IsDefinedFor(int playerLevel, string moduleId)
        {
            for (int i = 0; i < DifficultyData.Count; ++i)
            {
                if (DifficultyData[i].PlayerLevel == playerLevel && DifficultyData[i].ModuleIds != null && DifficultyData[i].ModuleIds.Contains(moduleId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the first entry for the player level that lists the module, then walks UnitTypes,
        /// converts each name with GameEconomyData.GetTypeEnum, and returns Levels at the first
        /// matching index. With the requested type named at index 1 and Levels {3, 5}, the result
        /// is 5. Returns 0 with no entry, no UnitTypes or no match; Levels must be at least as long
        /// as the matched index.
        /// </summary>
        public int GetLevel(int playerLevel, string moduleId, BuildingType type)
        {
            ModuleDifficultyData data = null;
            for (int i = 0; i < DifficultyData.Count; ++i)
            {
                if (DifficultyData[i].PlayerLevel == playerLevel && DifficultyData[i].ModuleIds != null && DifficultyData[i].ModuleIds.Contains(moduleId))
                {
                    data = DifficultyData[i];
                    break;
                }
            }

            if (data != null)
            {
                int[] levels = data.Levels;
                for (int i = 0; i < (UnitTypes != null ? UnitTypes.Length : 0) ; ++i)
                {
                    string typeString = UnitTypes[i];
                    BuildingType unitType = GameEconomyData.GetTypeEnum<BuildingType>(typeString);
                    if (unitType == type)
                    {
                        return levels[i];
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Same search as the building overload, converting UnitTypes names to CharacterType
        /// instead.
        /// </summary>
        public int GetLevel(int playerLevel, string moduleId, CharacterType type)
        {
            ModuleDifficultyData data = null;
            for (int i = 0; i < DifficultyData.Count; ++i)
            {
                if (DifficultyData[i].PlayerLevel == playerLevel && DifficultyData[i].ModuleIds != null && DifficultyData[i].ModuleIds.Contains(moduleId))
                {
                    data = DifficultyData[i];
                    break;
                }
            }

            if (data != null)
            {
                int[] levels = data.Levels;
                for (int i = 0; i < (UnitTypes != null ? UnitTypes.Length : 0); ++i)
                {
                    string typeString = UnitTypes[i];
                    CharacterType unitType = GameEconomyData.GetTypeEnum<CharacterType>(typeString);
                    if (unitType == type)
                    {
                        return levels[i];
                    }
                }
            }

            return 0;
        }
    }

    public class ModuleDifficultyData
    {
        public int PlayerLevel;

        public List<string> ModuleIds { get; set; }

        public int[] Levels { get; set; }

        public ModuleDifficultyData()
        {
            ModuleIds = new List<string>();
        }

        /// <summary>
        /// Appends without checking for duplicates.
        /// </summary>
        public void AddModuleId(string value)
        {
            ModuleIds.Add(value);
        }
    }
}
