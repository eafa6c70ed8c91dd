using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh run of the game for a test: the engine reset, the example's scenes, saved prefs in a file of its own.
public sealed class Game : IDisposable {
  readonly StringWriter output = new StringWriter();
  readonly Player player = new Player();
  readonly string prefsPath;
  readonly bool ownPrefs;

  // A game whose prefs file is new, or the one that an earlier run saved (a second run of the same player).
  public Game(string prefsPath = null) {
    // The prefs file is deleted only if this instance created it. Passing a path keeps it for a
    // later run by the same player.
    ownPrefs = prefsPath == null;
    this.prefsPath = prefsPath ?? Path.GetTempFileName();
    Engine.Reset();
    Engine.Output = output;
    Engine.PrefsPath = this.prefsPath;
    Scenes.Register();
  }

  // Runs the example's commands, one a line, and returns what they printed.
  public string Run(string commands) {
    // Remembers the output length so Run returns only what this call printed.
    int start = output.GetStringBuilder().Length;
    // A trailing newline gives an empty last line, which is still passed to the player.
    foreach (var line in commands.Split('\n')) {
      player.Run(line);
    }
    return output.ToString().Substring(start);
  }

  public string PrefsPath {
    get { return prefsPath; }
  }

  // What the output's lines that start with prefix say after it.
  public static string[] Lines(string output, string prefix) {
    // Trim also drops a trailing carriage return from each line.
    return output.Split('\n').Where((l) => l.StartsWith(prefix)).Select((l) => l.Substring(prefix.Length).Trim()).ToArray();
  }

  public static T Find<T>(string name) {
    return Engine.Find(name).GetComponent<T>();
  }

  public void Dispose() {
    Engine.Reset();
    // Restores console output so later code does not write into this disposed run's writer.
    Engine.Output = Console.Out;
    if (ownPrefs) {
      File.Delete(prefsPath);
    }
  }
}
