using System;
using System.IO;
using UnityEngine;

// Tests that drive the engine in this process share its statics: they run one at a time in the collection "Engine";
// the host runs are processes of their own and run beside them.
[assembly: Xunit.CollectionBehavior(MaxParallelThreads = 4)]

// Starts the engine stand-in afresh for a test: no objects, time at zero, an empty data folder.
static class Engine
{
	/// <summary>
	/// Each call makes a new, uniquely named temp folder, so no test sees files another left
	/// behind. The folder is never deleted here.
	/// </summary>
	public static string Fresh()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Player.Reset(dir);
		return dir;
	}
}
