/*
 * A float stat uses an ordered modifier chain, read fresh on each access. It starts at baseValue
 * and folds it through each modifier, which can multiply, add to or replace it.
 */
using System.Collections.Generic;

[System.Serializable]
public class FloatStat
{
    public float baseValue;
    List<IStatModifier<float>> modifiers = new List<IStatModifier<float>>();

    public float value
    {
        get
        {
            // Order matters: base 10 with add 5 then multiply 2 gives 30, while multiply then add
            // gives 25. A set modifier discards everything applied before it.
            float statValue = baseValue;
            foreach (var x in modifiers)
            {
                statValue = x.Combine(statValue);
            }
            return statValue;
        }
    }


    /// <summary>
    /// Assigning a float creates a new stat with an empty modifier list.
    /// </summary>
    public static implicit operator FloatStat(float baseValue)
    {
        return new FloatStat() { baseValue = baseValue };
    }

    public void AddModifier(IStatModifier<float> modifier)
    {
        modifiers.Add(modifier);
    }
    /// <summary>
    /// List.Remove drops only the first matching entry, so a modifier added twice stays applied
    /// once.
    /// </summary>
    public void RemoveModifier(IStatModifier<float> modifier)
    {
        modifiers.Remove(modifier);
    }
}
[System.Serializable]
public class FloatStatMultiplier : IStatModifier<float>
{
    public float modifier;

    public float Combine(float baseValue)
    {
        return baseValue * modifier;
    }
}
public class FloatStatAdd : IStatModifier<float>
{
    public float modifier;

    public float Combine(float baseValue)
    {
        return baseValue + modifier;
    }
}
public class FloatStatSet : IStatModifier<float>
{
    public float value;

    public float Combine(float baseValue)
    {
        return value;
    }
}
