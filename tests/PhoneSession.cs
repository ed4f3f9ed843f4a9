using System.Diagnostics;
using System.Text;

namespace Quavefen.Tests;

/// <summary>
/// Runs the phone host (stubs/Host) as a new user would: one process, touch commands on standard input, the screen
/// read back after each command. Each session has its own app data folder unless one is handed in.
/// </summary>
public sealed class PhoneSession : IDisposable
{
    public const string EndOfScreen = "--- end of screen ---";

    private readonly Process _process;

    public string DataDir { get; }

    /// <summary>The screen printed after the launch.</summary>
    public string Screen { get; private set; }

    public PhoneSession(string dataDir = null, string argument = null, IDictionary<string, string> env = null)
    {
        DataDir = dataDir ?? Directory.CreateTempSubdirectory("quavefen-test-").FullName;
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8,
        };
        info.ArgumentList.Add(Built("Host", "PhoneHost.dll"));
        if (argument != null) info.ArgumentList.Add(argument);
        info.Environment["PHONE_APPDATA_DIR"] = DataDir;
        foreach (var pair in env ?? ServiceStandIn.Env) info.Environment[pair.Key] = pair.Value;
        _process = Process.Start(info);
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginErrorReadLine();
        Screen = ReadScreen();
    }

    /// <summary>Sends one touch command and answers the screen printed after it.</summary>
    public string Do(string command)
    {
        _process.StandardInput.WriteLine(command);
        _process.StandardInput.Flush();
        return Screen = ReadScreen();
    }

    /// <summary>Repeats "wait" until the screen holds the text, for work that ends on another thread.</summary>
    public string WaitFor(string text, int seconds = 20)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        while (!Screen.Contains(text) && DateTime.Now < until) Do("wait 200");
        return Screen;
    }

    /// <summary>Ends the session with the given command and answers the process's exit code.</summary>
    public int End(string command = "quit")
    {
        _process.StandardInput.WriteLine(command);
        _process.StandardInput.Close();
        _process.StandardOutput.ReadToEnd();
        if (!_process.WaitForExit(30000)) _process.Kill(true);
        return _process.ExitCode;
    }

    private string ReadScreen()
    {
        var text = new StringBuilder();
        var task = Task.Run(() =>
        {
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && line != EndOfScreen) text.AppendLine(line);
        });
        if (!task.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("no screen after 60 s:\n" + text);
        return text.ToString();
    }

    /// <summary>The files the phone's process holds open now (read from /proc).</summary>
    public string[] OpenFiles()
    {
        var open = new List<string>();
        foreach (var fd in Directory.GetFiles($"/proc/{_process.Id}/fd"))
        {
            try
            {
                open.Add(new FileInfo(fd).LinkTarget);
            }
            catch (IOException)
            {
                // Closed meanwhile.
            }
        }
        return open.Where(path => path != null).ToArray();
    }

    /// <summary>The path of a program built from stubs/&lt;project&gt; in the test run's configuration.</summary>
    public static string Built(string project, string file)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Quavefen.sln"))) dir = dir.Parent;
        var config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
        return Path.Combine(dir.FullName, "stubs", project, "bin", config, "net10.0", file);
    }

    public void Dispose()
    {
        if (!_process.HasExited) _process.Kill(true);
        _process.Dispose();
    }
}
