using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh run of the game: the host program in its own process with its own data folder, driven
/// by typed commands. Each command's output ends with a blank line.
/// </summary>
sealed class Game : IDisposable {
	readonly Process process;
	public readonly string data;
	public readonly StringBuilder all = new StringBuilder();

	public Game(string data = null, string lang = "en_US.UTF-8", params string[] args) {
		this.data = data ?? Directory.CreateTempSubdirectory("game").FullName;
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
		start.ArgumentList.Add("--data");
		start.ArgumentList.Add(this.data);
		foreach (string arg in args) start.ArgumentList.Add(arg);
		start.Environment["LANG"] = lang;
		start.Environment["USER"] = "tester";
		process = Process.Start(start);
	}

	/// <summary>Runs one command and returns what it printed.</summary>
	public string Do(string command) {
		process.StandardInput.WriteLine(command);
		process.StandardInput.Flush();
		var output = new StringBuilder();
		string line;
		while ((line = process.StandardOutput.ReadLine()) != null && line != "") output.AppendLine(line);
		all.Append(output);
		return output.ToString();
	}

	/// <summary>Ends the input and returns what the program printed until it stopped.</summary>
	public string End() {
		process.StandardInput.Close();
		string rest = process.StandardOutput.ReadToEnd();
		process.WaitForExit();
		all.Append(rest);
		return rest;
	}

	/// <summary>A data folder past the first start, holding a save made of the given set progress JSON.</summary>
	public static string WithSave(string setProgress) {
		string dir = Directory.CreateTempSubdirectory("game").FullName;
		string save = Dump.CompressOut("{\"setProgress\":" + setProgress + ",\"tutorialHidden\":{},\"version\":1}");
		File.WriteAllText(Path.Combine(dir, "prefs.txt"), "first_run\t0\nprofile_0\t" + Uri.EscapeDataString(save) + "\n");
		return dir;
	}

	/// <summary>The save in the data folder's player settings, as JSON: what WithSave writes.</summary>
	public static string Save(string data) {
		string line = Array.Find(File.ReadAllLines(Path.Combine(data, "prefs.txt")), l => l.StartsWith("profile_0\t"));
		return Dump.CompressIn(Uri.UnescapeDataString(line.Substring(10)));
	}

	/// <summary>From the start to the menu scene, its fade-in done.</summary>
	public Game ToMenu() {
		Do("wait 6");
		return this;
	}

	/// <summary>"X Y" of the first line of a show that starts with what and gives a place: "... at (X, Y)".</summary>
	public static string At(string shown, string what) {
		Match m = Regex.Match(shown, "(?m)^" + Regex.Escape(what) + @"[^\n]*? at \((-?\d+), (-?\d+)\)");
		Assert.True(m.Success, what + " is not on the screen:\n" + shown);
		return m.Groups[1].Value + " " + m.Groups[2].Value;
	}

	public void Dispose() {
		if (!process.HasExited) End();
	}
}
