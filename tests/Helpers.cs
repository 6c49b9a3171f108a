using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.game.manager;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Repo
{
    public static readonly string Root = FindRoot();

    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(System.IO.Path.Combine(dir, "stubs/cdn.sh"))) dir = System.IO.Path.GetDirectoryName(dir);
        return dir;
    }

    public static string Path(string relative) => System.IO.Path.Combine(Root, relative);

    public static string Temp() => Directory.CreateTempSubdirectory("game-test").FullName;

    /// <summary>The shipped language table is set up once, for Word and for the in-process tests.</summary>
    static Repo()
    {
        LanguageManager.SetUp(File.ReadAllText(Path("src/Assets/StreamingAssets/xml/zh.assetbundle")).Split('\n', 2)[1]);
    }

    /// <summary>A word of the shipped language table.</summary>
    public static string Word(string key) => LanguageManager.GetWord(key);

    public static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static void Write(string path, byte[] bytes)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
    }

    public static byte[] Version(string lines) => Encoding.UTF8.GetBytes("TextAsset version\n" + lines + "\n");
}

/// <summary>A program run by a test, with its output kept as it comes.</summary>
class Run : IDisposable
{
    protected readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public Run(string file, string arguments, Dictionary<string, string> env)
    {
        ProcessStartInfo start = new ProcessStartInfo(file, arguments)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = Repo.Root
        };
        foreach (var pair in env) start.Environment[pair.Key] = pair.Value;
        process = Process.Start(start);
        process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public bool WaitFor(string text, int seconds = 30)
    {
        for (int i = 0; i < seconds * 20 && !Output.Contains(text); i++) Thread.Sleep(50);
        return Output.Contains(text);
    }

    /// <summary>Waits for the program to end, then for the rest of its output.</summary>
    protected bool Exits(int seconds)
    {
        if (!process.WaitForExit(seconds * 1000)) return false;
        process.WaitForExit();
        return true;
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill(true);
        process.WaitForExit();
    }
}

/// <summary>The CDN stand-in (stubs/cdn.sh) on a port of its own; Log is nginx's access log.</summary>
class Cdn : Run
{
    public readonly string Folder;
    public readonly int Port;

    public Cdn(string folder = null, string conf = "") : this(folder ?? Repo.Temp(), Repo.FreePort(), conf)
    {
    }

    Cdn(string folder, int port, string conf)
        : base("bash", $"stubs/cdn.sh {folder} {port}", new Dictionary<string, string> { ["CDN_CONF"] = conf })
    {
        Folder = folder;
        Port = port;
        for (int i = 0; i < 200; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Dispose();
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
            }
        }
        throw new Exception("the CDN did not start: " + Output);
    }

    public string Log => Output;

    public void Put(string path, byte[] bytes) => Repo.Write(System.IO.Path.Combine(Folder, path), bytes);
}

/// <summary>The Player host in its own process, pointed at a CDN through the proxy setting.</summary>
class Player : Run
{
    public readonly string Persistent;

    public Player(int cdnPort, string persistent, string options = "")
        : base("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "Player.dll")} --persistent {persistent} {options}",
            new Dictionary<string, string> { ["http_proxy"] = "http://127.0.0.1:" + cdnPort, ["no_proxy"] = "" })
    {
        Persistent = persistent;
    }

    /// <summary>Waits for the Player to end by itself, its input still open.</summary>
    public bool Ends(int seconds = 30) => Exits(seconds);

    public void Click() => process.StandardInput.WriteLine();

    /// <summary>Closes the Player's input, which quits it.</summary>
    public bool Quit(int seconds = 10)
    {
        process.StandardInput.Close();
        return Exits(seconds);
    }
}
