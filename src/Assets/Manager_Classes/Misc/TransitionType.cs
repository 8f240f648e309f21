// How a scene change (or a screen change) is covered by the loading transition.
public enum TransitionType
{
	None,		// no fade, the next scene loads at once
	Fade,		// fade out, act, fade in as soon as the load has finished
	/// <summary>
	/// ChangeSequence always uses this for Map.
	/// </summary>
	FadeWait,	// fade out, act, fade in when the next scene calls SequenceManager.FinishTransition()
}
