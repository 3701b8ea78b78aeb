using UnityEngine;

namespace AI
{
    /// <summary>
    /// One thing a bot does for a while: for its duration the bot's priority target is one of its
    /// wander or powerup targets, or none.
    /// </summary>
    [CreateAssetMenu(fileName = "Behaviour")]
    public class Behaviour : ScriptableObject
    {
        public enum TargetList
        {
            None,
            Wander,
            Powerup
        }

        public float duration;
        public TargetList targets;

        public void OnStart(VehicleAI ai, VehicleController vehicle)
        {
            GameObject[] list = null;
            if (targets == TargetList.Wander)
            {
                list = ai.wanderTargets;
            }
            else if (targets == TargetList.Powerup)
            {
                list = ai.powerupTargets;
            }

            if (list != null && list.Length > 0)
            {
                ai.priorityTarget.Set(list[Random.Range(0, list.Length)]);
            }
            else
            {
                ai.priorityTarget.Clear();
            }
        }

        public void OnUpdate(VehicleAI ai, VehicleController vehicle)
        {
        }

        public void OnEnd(VehicleAI ai, VehicleController vehicle)
        {
            ai.priorityTarget.Clear();
        }
    }
}
