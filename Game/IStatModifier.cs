/// <summary>
/// One step applied to a stat's value; the stat passes each modifier the result of the one before.
/// </summary>
public interface IStatModifier<T>
{
    T Combine(T baseValue);
}
