/*
 * Sets up one isolated run of the game host for each test and offers path lookups over its
 * objects. The constructor resets the engine, points PlayerPrefs at a new temporary file, seeds
 * it, routes log lines into Log and registers the scenes before any load. Dispose checks that the
 * engine raised no errors, restores console logging and deletes the file. Engine, prefs and the
 * log handler are static, so tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as the player does: the host's scenes and commands, a PlayerPrefs file of the
/// test's own, and the log lines collected.
/// </summary>
public class Play : IDisposable
{
    public readonly List<string> Log = new List<string>();
    /// <summary>
    /// A new GUID for each instance keeps one test's prefs from reaching the next.
    /// </summary>
    readonly string prefsFile = Path.Combine(Path.GetTempPath(), "cargame-test-" + Guid.NewGuid() + ".txt");

    public Play(string scene = null, params string[] prefs)
    {
        Engine.Reset();
        UnityEngine.Purchasing.UnityPurchasing.testStorePays = false;
        PlayerPrefs.UseFile(prefsFile);
        foreach (var p in prefs)
        {
            var kv = p.Split('=');
            // Each entry is key=value. A dot makes the value a float read in the invariant
            // culture, so "DriveMode=6.0" becomes 6f and "Coins=750" the int 750.
            if (kv[1].Contains(".")) PlayerPrefs.SetFloat(kv[0], float.Parse(kv[1], System.Globalization.CultureInfo.InvariantCulture));
            else PlayerPrefs.SetInt(kv[0], int.Parse(kv[1]));
        }
        Debug.LogHandler = Log.Add;
        Scenes.RegisterAll();
        if (scene != null) Load(scene);
    }

    /// <summary>
    /// The extra frame lets the scene run once before the test reads it.
    /// </summary>
    public void Load(string scene) { Run("load " + scene); Run("frames 1"); }

    /// <summary>Runs host commands; a command answering "error:" fails the test.</summary>
    public string Run(params string[] lines)
    {
        string all = "";
        foreach (var line in lines)
        {
            string output = Commands.Run(line);
            Assert.False(output.StartsWith("error:"), line + " -> " + output);
            all += output + "\n";
        }
        return all;
    }

    public Transform Find(string path)
    {
        // The path is split once, so "CanvasGroup/Canvas/X" matches objects named CanvasGroup and
        // looks up "Canvas/X" under each of them. The first hit wins; with none, the test fails.
        var parts = path.Split(new[] { '/' }, 2);
        foreach (var go in Engine.Objects)
        {
            if (go.name != parts[0]) continue;
            var t = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
            if (t != null) return t;
        }
        throw new Xunit.Sdk.XunitException("no object " + path);
    }

    public string Text(string path) { return Find(path).GetComponent<Text>().text; }
    public bool Active(string path) { return Find(path).gameObject.activeInHierarchy; }
    public T Get<T>(string path) { return Find(path).GetComponent<T>(); }

    public void Dispose()
    {
        Assert.Empty(Engine.Errors);
        Debug.LogHandler = Console.WriteLine;
        File.Delete(prefsFile);
    }
}
