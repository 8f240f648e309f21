using UnityEngine;

/// <summary>
/// タブインデックス情報つきコンポーネント
/// </summary>
public class WorldTabInfo : MonoBehaviour
{
	/// <summary>
	/// Defaults to 0 until set, and its range is not checked.
	/// </summary>
	public int _Index
	{
		get;
		set;
	}
}
