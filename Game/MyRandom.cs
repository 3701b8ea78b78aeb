/*
 * Wraps a seeded System.Random, so a given seed yields a repeatable sequence of doubles, ints and
 * floats.
 */
using System;

public class MyRandom
{
	private System.Random rnd;

	public MyRandom(int seed) { rnd = new System.Random(seed); }

	public double NextValue { get { return rnd.NextDouble(); } } 

	public int Range(int min, int max) { return (int)(min + NextValue * (float)(max-min)); } 
	public float Range(float min, float max) { return min + (float)NextValue * (max-min); }
}
