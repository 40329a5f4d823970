using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

// The devices plugged in for a test, as stubs/start.sh does for a run: a fresh run folder holding the player's data
// folder (SCN6_server.exe in StreamingAssets), the KFORCE plates on /dev/ttyUSB40 and 41, MotionVR on \\.\COM8 in the
// current folder. Each plate sensor starts at kgPerSensor kg.
public sealed class DeviceRig : IDisposable
{
    /// <summary>
    /// Each rig gets its own folder, so two rigs never share pseudo-terminal peers or copied files.
    /// </summary>
    readonly string _run = Path.Combine(Path.GetTempPath(), "mct-run-" + Guid.NewGuid().ToString("N"));
    readonly List<Process> _processes = new List<Process>();
    readonly List<string> _links = new List<string>();
    readonly Process _left, _right, _motionVRLink;
    readonly StringBuilder _motionVR = new StringBuilder();

    public DeviceRig(float kgPerSensor = 0)
    {
        // Set before anything reads the data folder; the SCN6 server executable is looked for
        // under it.
        Host.DataPath = Path.Combine(_run, "MCT_Data");
        string bin = Path.Combine(Host.DataPath, "StreamingAssets", "SCN6", "bin");
        Directory.CreateDirectory(bin);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SCN6_server.exe"), Path.Combine(bin, "SCN6_server.exe"));
        Pair("/dev/ttyUSB40", Path.Combine(_run, "plateL"));
        Pair("/dev/ttyUSB41", Path.Combine(_run, "plateR"));
        // On Linux \\.\COM8 is a plain file name, so the link is created in the current folder.
        _motionVRLink = Pair(Path.Combine(Directory.GetCurrentDirectory(), @"\\.\COM8"), Path.Combine(_run, "motionvr"));
        // Written with the invariant culture so a decimal always uses a dot. There is one value
        // for each of the four sensors.
        string kg = string.Join(" ", Enumerable.Repeat(kgPerSensor.ToString(System.Globalization.CultureInfo.InvariantCulture), 4));
        _left = Start("plate KFORCEPlateL " + Path.Combine(_run, "plateL") + " " + kg);
        _right = Start("plate KFORCEPlateR " + Path.Combine(_run, "plateR") + " " + kg);
        // OutputDataReceived fires on another thread, so the builder is locked.
        Start("motionvr " + Path.Combine(_run, "motionvr")).OutputDataReceived += (s, e) => { lock (_motionVR) _motionVR.AppendLine(e.Data); };
        // The MotionVR process was the last one started. Reading begins only after the handler is
        // attached.
        _processes.Last().BeginOutputReadLine();
    }

    public string MotionVROutput { get { lock (_motionVR) return _motionVR.ToString(); } }

    // What the SDK's SCN6 server wrote in its log (the SDK names it scn6_server.log, in the current folder).
    public string Scn6Log
    {
        get
        {
            try
            {
                // The shared modes let the log be read while the server still holds it open for
                // writing.
                using (var reader = new StreamReader(new FileStream("scn6_server.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    return reader.ReadToEnd();
            }
            catch (FileNotFoundException) { return ""; }
        }
    }

    public void SetWeights(bool left, float fl, float fr, float rl, float rr)
    {
        (left ? _left : _right).StandardInput.WriteLine(FormattableString.Invariant($"{fl} {fr} {rl} {rr}"));
    }

    // The MotionVR cable pulled out: its port gives errors.
    public void UnplugMotionVR() { _motionVRLink.Kill(); }

    Process Pair(string link, string peer)
    {
        _links.Add(link);
        // a backslash is unescaped by Mono's argument parsing, then by socat
        var socat = Run("socat", $"pty,raw,echo=0,link={link.Replace(@"\", @"\\\\")} pty,raw,echo=0,link={peer}");
        // Waits up to 100 × 50 ms = 5 s for both ends to appear, then goes on regardless.
        for (int i = 0; i < 100 && !(File.Exists(link) && File.Exists(peer)); i++) Thread.Sleep(50);
        return socat;
    }

    Process Start(string arguments)
    {
        return Run("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices.exe") + " " + arguments);
    }

    Process Run(string file, string arguments)
    {
        // Standard input is redirected so SetWeights can write to the plates. Redirection needs
        // UseShellExecute off.
        var process = Process.Start(new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        });
        _processes.Add(process);
        return process;
    }

    public void Dispose()
    {
        // the devices before their pseudo-terminals, which would end them first
        foreach (var process in Enumerable.Reverse(_processes))
        {
            if (!process.HasExited) process.Kill();
            // Waits for the exit so no process still holds the files deleted below.
            process.WaitForExit();
        }
        // The links lie outside the run folder (/dev and the current folder), so they are deleted
        // one by one.
        _links.ForEach(File.Delete);
        Directory.Delete(_run, true);
    }
}
