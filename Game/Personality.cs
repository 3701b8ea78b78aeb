using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bot's character: the behaviours it picks from, each with a weight.
/// </summary>
[CreateAssetMenu(fileName = "Personality")]
public class Personality : ScriptableObject
{
    [Serializable]
    public class WeightedBehaviour
    {
        public AI.Behaviour behaviour;
        public int weight;
    }

    public WeightedBehaviour[] behaviours;

    public AI.Behaviour GetBehaviour(VehicleAI ai, VehicleController vehicle)
    {
        var weights = new Dictionary<AI.Behaviour, int>();
        foreach (var item in behaviours)
        {
            weights[item.behaviour] = item.weight;
        }
        return WeightedRandomizer.From(weights).TakeOne();
    }
}
