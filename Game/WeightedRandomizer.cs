/*
 * Picks a key at random, with probability proportional to its integer weight; From only lets the
 * compiler infer the type argument for the generic class.
 */
using System;
using System.Collections.Generic;

public static class WeightedRandomizer
{
	public static WeightedRandomizer<R> From<R>(Dictionary<R, int> weights)
	{
		return new WeightedRandomizer<R>(weights);
    }
}

public class WeightedRandomizer<T>
{
    private static Random _random = new Random();

    private Dictionary<T, int> _weights;

    public WeightedRandomizer(Dictionary<T, int> weights)
    {
        _weights = weights;
    }

    /// <summary>
    /// Sorts entries by ascending weight, draws rng in 0..sum-1, and walks the list subtracting
    /// each weight until rng falls inside one. With A=1 and B=3 the sum is 4: rng 0 picks A, while
    /// rng 1..3 becomes 0..2 after subtracting A's weight and picks B, three chances in four.
    /// </summary>
    public T TakeOne()
    {
        List<KeyValuePair<T, int>> sortedWeights = Sort(_weights);

        int amountSum = 0;
        foreach (var amount in _weights)
        {
            amountSum += amount.Value;
        }

        int rng = _random.Next(0, amountSum);

        // Defaults to the heaviest entry, which is returned when the loop finds no match.
        T selected = sortedWeights[sortedWeights.Count - 1].Key;
        foreach (var item in sortedWeights)
        {
            if (rng < item.Value)
            {
                selected = item.Key;
                break;
            }
                
            rng -= item.Value;
        }

        return selected;
    }

    private List<KeyValuePair<T, int>> Sort(Dictionary<T, int> weights)
    {
        List<KeyValuePair<T, int>> myList = new List<KeyValuePair<T, int>>(weights);

        myList.Sort((KeyValuePair<T, int> firstPair, KeyValuePair<T, int> nextPair) =>
        {
            return firstPair.Value.CompareTo( nextPair.Value );
        });

        return myList;
    }
}
