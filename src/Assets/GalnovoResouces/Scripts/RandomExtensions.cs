/*
 * Shuffles the array in place with the given generator, using the Fisher–Yates method.
 */
using System;
internal static class RandomExtensions
{
	public static void Shuffle<T>(this Random rng, T[] array)
	{
		int count = array.Length;
		while (count > 1)
		{
			int swapIdx = rng.Next(count--);
			T t = array[count];
			array[count] = array[swapIdx];
			array[swapIdx] = t;
		}
	}
}
