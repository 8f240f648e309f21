using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Starts the engine stand-in afresh for a test: no objects, time at zero, an empty data folder.
static class Engine
{
	public static string Fresh()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Player.Reset(dir);
		return dir;
	}
}
