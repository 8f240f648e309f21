using System;
using System.Diagnostics;
using System.IO;

// Runs the program's own start (host) in a process of its own, as a person would: commands on standard
// input, the screen dumps and logs on standard output. Each run gets the game's statics afresh.
static class Host
{
	/// <summary>
	/// Starts one host process per call. Game statics are fresh on every run, and only the data
	/// folder carries state from one run to the next.
	/// </summary>
	public static string Run(string commands, string data = null, string scene = null)
	{
		data = data ?? NewData();
		string dll = Path.Combine(AppContext.BaseDirectory, "host.dll");
		var start = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
			UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory,
		};
		start.ArgumentList.Add(dll);
		start.ArgumentList.Add("--data");
		start.ArgumentList.Add(data);
		if (scene != null) {
			start.ArgumentList.Add("--scene");
			start.ArgumentList.Add(scene);
		}
		using (var p = Process.Start(start)) {
			// Stderr is drained in the background before stdin is written and stdout is read.
			// Otherwise a full pipe could block the child and this wait.
			var err = p.StandardError.ReadToEndAsync();
			// "; " separates the steps. The trailing quit ends the host after the last step.
			p.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
			// Closing stdin tells the host no more commands are coming.
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			// After two minutes the host is killed, and whatever it printed is still returned.
			if (!p.WaitForExit(120000))
				p.Kill();
			// Stderr is appended so that assertions also see what the host logged there.
			return output + err.Result;
		}
	}

	// A data folder whose next start is a returning player's: a new player's first run ends at the Intro.
	// It is made once; each caller gets a copy of its own.
	static readonly Lazy<string> s_returning = new Lazy<string>(() => {
		string data = NewData();
		Run("until TitleTop; wait 3; send SeqTitle OnTouchScreen; wait 2; send Panel_Agreement(Clone) OnClickAgree; until Intro", data);
		return data;
	});

	public static string ReturningPlayer()
	{
		string copy = NewData();
		foreach (string file in Directory.GetFiles(s_returning.Value, "*", SearchOption.AllDirectories)) {
			string target = Path.Combine(copy, Path.GetRelativePath(s_returning.Value, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			// The copy folder is brand new, so File.Copy never meets an existing target.
			File.Copy(file, target);
		}
		return copy;
	}

	// The returning player's way to the Map.
	public const string ToMap = "until TitleTop; wait 3; send SeqTitle OnTouchScreen; wait 2; until Map; wait 2; ";

	public static string NewData()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}
}
