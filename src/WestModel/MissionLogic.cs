/*
 * Runs a mission as an ordered array of step handlers that subclasses must fill in. The first Tick
 * starts step 0. Each handler is called with 0 when its step starts, and if it returns true it
 * also receives each later Tick's delta. CompleteStep ends the current step, clears the tick
 * handler and starts the next one until the array is exhausted. BuildingDestroyed and
 * CharacterDestroyed let subclasses test whether every unit of a type is down.
 */
using UnityEngine;

namespace WestModel
{
    public abstract class MissionLogic
    {
        protected TownModel town;
        protected MissionStepHandler[] steps;
        protected MissionStepHandler tickHandler;
        protected int stepIndex;

        public MissionLogic(TownModel town)
        {
            this.town = town;
            // -1 means not started; the first Tick moves it to 0 and starts that step.
            stepIndex = -1;
        }

        public void Tick(long deltaTime)
        {
            if (stepIndex == -1)
            {
                stepIndex = 0;
                StartStep();
            }
            if (tickHandler != null)
            {
                tickHandler(deltaTime);
            }
        }

        protected void StartStep()
        {
            MissionStepHandler stepHandler = steps[stepIndex];

            town.Debug.Log("MissionLogic.StartStep " + stepIndex + " " + stepHandler.Method.Name);

            // A handler returning false is never ticked, and the mission waits on that step until
            // CompleteStep is called.
            bool keepTicking = stepHandler(0);
            if (keepTicking)
            {
                tickHandler = stepHandler;
            }
        }

        protected void CompleteStep()
        {
            MissionStepHandler stepHandler = steps[stepIndex];

            town.Debug.Log("MissionLogic.CompleteStep " + stepIndex + " " + stepHandler.Method.Name);

            tickHandler = null;
            stepIndex++;
            // After the last step, stepIndex equals steps.Length and tickHandler is null, so Tick
            // does nothing. CompleteStep must not be called again, since it would index past the
            // array.
            if (steps.Length > stepIndex)
            {
                StartStep();
            }
        }

        protected bool BuildingDestroyed(BuildingType type)
        {
            // Starts true, so a town with no building of that type also counts as destroyed.
            bool result = true;
            for (int i = 0; i < town.Buildings.Count; ++i)
            {
                BuildingModel building = town.Buildings[i];
                if (building.Type == type && building.HitPoints > 0)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        protected bool CharacterDestroyed(CharacterType type)
        {
            bool result = true;
            for (int i = 0; i < town.Characters.Count; ++i)
            {
                CharacterModel character = town.Characters[i];
                if (character.Type == type && character.HitPoints > 0)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }
    }
}
