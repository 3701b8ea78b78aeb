/*
 * A boolean stat works out its value on every read. It starts from baseValue and passes it through
 * each added modifier in the order they were added, with each output feeding the next. A toggle
 * modifier inverts its input, and a set modifier replaces it.
 */
using System.Collections.Generic;

public class BoolStat
{
    public bool baseValue;
    List<IStatModifier<bool>> modifiers = new List<IStatModifier<bool>>();

    public bool value
    {
        get
        {
            // Example: base true with a toggle, then a set of false, yields false.
            bool statValue = baseValue; 
            foreach (var x in modifiers)
            {
                statValue = x.Combine(statValue);
            }
            return statValue;
        }
    }


    public static implicit operator BoolStat(bool baseValue)
    {
        return new BoolStat() { baseValue = baseValue };
    }

    public void AddModifier(IStatModifier<bool> modifier)
    {
        modifiers.Add(modifier);
    }
    public void RemoveModifier(IStatModifier<bool> modifier)
    {
        modifiers.Remove(modifier);
    }
}
public class BoolStatToggle : IStatModifier<bool>
{
    public bool Combine(bool baseValue)
    {
        return !baseValue;
    }
}
public class BoolStatSet : IStatModifier<bool>
{
    public bool value;
    public bool Combine(bool baseValue)
    {
        return value;
    }
}
