// Stand-in for UnityEngine.HideFlags (Unity engine): object visibility and saving flags, Unity 4's numbers.
using System;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSave = 4,
		NotEditable = 8,
		HideAndDontSave = 13,
	}
}
