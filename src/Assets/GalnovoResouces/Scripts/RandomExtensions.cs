using System;
internal static class RandomExtensions
{
	public static void Shuffle<T>(this Random rng, T[] array)
	{
		int num = array.Length;
		while (num > 1)
		{
			int num2 = rng.Next(num--);
			T t = array[num];
			array[num] = array[num2];
			array[num2] = t;
		}
	}
}
