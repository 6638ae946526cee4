using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

// A process of the built start, as a player starts it: in a folder of its own whose server.xml names the master
// server's port on this machine, driven by typed commands on its standard input. What it prints is kept.
public sealed class Peer : IDisposable
{
    private readonly Process process;
    private readonly StringBuilder output = new StringBuilder();

    public string Folder { get; }

    public Peer(ushort masterPort, string deviceId = null, params string[] args)
    {
        Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        XMLMasterServer.Save(Directory.CreateDirectory(Path.Combine(Folder, "Data")).FullName, "127.0.0.1", masterPort);
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Start"), string.Join(" ", args))
        {
            WorkingDirectory = Folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        if (deviceId != null)
            start.Environment["DEVICE_ID"] = deviceId;
        process = new Process { StartInfo = start };
        process.OutputDataReceived += (sender, line) =>
        {
            lock (output)
                output.AppendLine(line.Data);
        };
        process.Start();
        process.BeginOutputReadLine();
    }

    public string Output
    {
        get
        {
            lock (output)
                return output.ToString();
        }
    }

    public bool Running => !process.HasExited;

    public void Send(string commands)
    {
        process.StandardInput.WriteLine(commands);
        process.StandardInput.Flush();
    }

    // Types `screen` until a screen that it prints (with the lines logged after it) holds the text; returns that screen.
    public string Until(string text, int seconds = 30)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            int from = Output.Length;
            Send("screen");
            Thread.Sleep(300);
            string seen = Output.Substring(from).Split("Text \"Version Text\"").LastOrDefault(screen => screen.Contains(text));
            if (seen != null)
                return seen;
        }
        Assert.Fail($"Not seen in {seconds} s: {text}\n{Output}");
        return null;
    }

    // Waits until the output holds the text, printed at any time.
    public void Logged(string text, int seconds = 30)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); !Output.Contains(text); Thread.Sleep(100))
            if (DateTime.Now > end)
                Assert.Fail($"Not printed in {seconds} s: {text}\n{Output}");
    }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill(true);
        process.WaitForExit();
    }
}
