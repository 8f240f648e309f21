/*
 * Turns a total experience value into a level and a progress fraction by treating exp as a running
 * sum: exp[0] starts the sum and each later entry is one level's span.
 */
using UnityEngine;

public class LevelInfoParameter
{
	// 指定レベルを考慮した経験値の保持
	public int[] exp;

	/// <summary>
	/// 渡された経験値を元に現在のレベルを求める
	/// </summary>
	/// <returns>現在レベル</returns>
	/// <param name="curExp">経験値</param>
	public int GetCurrentLevel( int curExp )
	{
		// With exp = {0,10,20} and curExp 15, the sum reaches 10 (not above 15) and then 30, so
		// the level is 2. Past the last sum the result is exp.Length.
		int level = exp[0];

		for ( int i = 1;i < exp.Length;i++ )
		{
			level += exp[i];
			if ( curExp < level )
			{
				return i;
			}
		}

		return exp.Length;
	}

	public float GetExpRate( int curExp )
	{
		int accExp = exp[0];

		for ( int i = 1;i < exp.Length;i++ )
		{
			if ( curExp < accExp + exp[i] )
			{
				// For exp = {0,10,20} and curExp 15 this gives (15 - 10) / 20 = 0.25. At or past
				// the final sum it returns 1.
				return (float)( curExp - accExp ) / exp[i];
			}

			accExp += exp[i];
		}

		return 1.0f;
	}
}
