/*
 * Holds the area and place IDs of one lottery bar icon, -1 until set.
 */
using UnityEngine;

public class BarIconInfo : MonoBehaviour
{
	public int _areaID = -1;

	public int _placeID = -1;
}
