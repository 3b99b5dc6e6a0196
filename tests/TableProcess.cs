/*
 * Starts Table.dll under dotnet at speed 2, pointed at the given port and a fresh temporary prefs
 * file. Commands go in as lines on standard input. Show reads standard output up to the "coins "
 * line, so calls to it must not overlap. Dispose kills the process if it is still running and
 * deletes the prefs file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

/// <summary>A table started as its own process of the start, at twice real time, against the given server.</summary>
public sealed class TableProcess : IDisposable
{
    readonly Process process;
    readonly string prefs = Path.Combine(Path.GetTempPath(), "uno-prefs-" + Guid.NewGuid() + ".json");

    public TableProcess(int port, string name, params string[] args)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Table.dll"), "--name", name, "--speed", "2" }.Concat(args))
            start.ArgumentList.Add(arg);
        start.Environment["PHOTON_SERVER"] = "localhost:" + port;
        start.Environment["UNITY_PLAYERPREFS"] = prefs;
        process = Process.Start(start);
        // Reads standard error and throws it away, so a full error pipe cannot stall the child.
        process.ErrorDataReceived += (sender, e) => { };
        process.BeginErrorReadLine();
    }

    public void Send(string command) => process.StandardInput.WriteLine(command);

    /// <summary>The table's text: the lines of one show.</summary>
    public List<string> Show()
    {
        Send("show");
        List<string> lines = new List<string>();
        // If output ends before a "coins " line, this returns the lines read so far.
        for (string line = process.StandardOutput.ReadLine(); line != null; line = process.StandardOutput.ReadLine())
        {
            lines.Add(line);
            if (line.StartsWith("coins ")) break;
        }
        return lines;
    }

    /// <summary>
    /// Returns "" when no line starts with the given text.
    /// </summary>
    public static string Line(List<string> show, string start) => show.FirstOrDefault(l => l.StartsWith(start)) ?? "";

    public void Dispose()
    {
        if (!process.HasExited) process.Kill();
        process.Dispose();
        File.Delete(prefs);
    }
}
