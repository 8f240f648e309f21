// Part of the engine stand-in (no Unity counterpart): what a component shows in Player.Dump.
namespace UnityEngine {
	// A component that shows text in Player.Dump (a label's text, a sprite's name, an input's value).
	public interface IDumpable {
		string DumpText();
	}
}
