// Runs the built launcher as its users do: mono src/bin/Debug/net48/lt-launcher.exe on the display of the
// environment, with a fresh application-data folder, stubs/UpdateServer as its HTTP proxy, stubs/browser on
// PATH, and each message box answered with xdotool. One class, so that no two windows are up at once.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Xunit;

namespace LauncherTests;

/// <summary>
/// xUnit makes a new instance for each test, so each test gets its own _work folder and Dispose
/// removes it afterwards.
/// </summary>
public class LauncherRunTests : IDisposable
{
    /// <summary>
    /// Found by walking up from the test output folder to the folder holding lt-launcher.slnx. The
    /// built binaries and src/Form1.cs are located from there.
    /// </summary>
    static readonly string Top = FindTop(AppContext.BaseDirectory);
    /// <summary>
    /// Site, AppData and the browser log all live under this folder, so a test leaves nothing
    /// behind once Dispose deletes it.
    /// </summary>
    readonly string _work = Directory.CreateTempSubdirectory("lt-launcher-test").FullName;
    string Site => Path.Combine(_work, "site");
    /// <summary>
    /// Passed to the launcher as XDG_CONFIG_HOME, which is why its LoLTool folder appears here.
    /// </summary>
    string AppData => Path.Combine(_work, "appdata");
    /// <summary>
    /// Where the launcher installs the tool; tests seed it first to act as an earlier install.
    /// </summary>
    string LocalBin => Path.Combine(AppData, "LoLTool", "bin");
    string BrowserLog => Path.Combine(_work, "browser.log");

    public void Dispose() => Directory.Delete(_work, true);

    [Fact]
    public void UpdateInstallsChangedFilesAndLaunchesTool()
    {
        var bin = Path.Combine(Site, "bin");
        Directory.CreateDirectory(Path.Combine(bin, "sub"));
        CopyToolStandIn(bin);
        File.WriteAllText(Path.Combine(bin, "unchanged.txt"), "same bytes");
        File.WriteAllText(Path.Combine(bin, "changed.txt"), "new bytes");
        File.WriteAllText(Path.Combine(bin, "sub/added.txt"), "added");
        File.WriteAllText(Path.Combine(Site, "outside.txt"), "outside");
        // Relative paths of every file served under /bin/, including the copied tool files and
        // sub/added.txt.
        var listed = Directory.GetFiles(bin, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(bin, f)).ToList();
        // Each entry reads "path md5hex". The version equals the launcher's own, so no
        // new-launcher prompt appears. The hash for ../outside.txt is taken from
        // Site/bin/../outside.txt, so it matches a real file outside bin.
        WriteSite(LauncherVersion(), listed.Append("../outside.txt").Select(f => f + " md5" + Md5(Path.Combine(bin, f))));
        Directory.CreateDirectory(LocalBin);
        // Same bytes give the same MD5, so this file must not be downloaded; changed.txt differs
        // and must be.
        File.WriteAllText(Path.Combine(LocalBin, "unchanged.txt"), "same bytes");
        File.WriteAllText(Path.Combine(LocalBin, "changed.txt"), "old bytes");

        // A null answer means no message box is expected.
        var (exit, requests) = Run(serve: true, answer: null);

        Assert.Equal(0, exit);
        foreach (var file in listed)
            Assert.Equal(File.ReadAllBytes(Path.Combine(bin, file)), File.ReadAllBytes(Path.Combine(LocalBin, file)));
        // Lines printed by the server read "METHOD path code", with the code cut to its first
        // three characters.
        Assert.Contains("GET /bin/changed.txt 200", requests);
        Assert.DoesNotContain(requests, r => r.Contains("unchanged.txt") || r.Contains("outside.txt"));
        Assert.True(Directory.Exists(Path.Combine(AppData, "LoLTool", "hotkeys")));
        // GetFiles also requires the temp folder to exist; it must end up empty.
        Assert.Empty(Directory.GetFiles(Path.Combine(AppData, "LoLTool", "temp"), "*", SearchOption.AllDirectories));
        // The trailing "/" keeps a sibling such as binx from passing as LocalBin.
        Assert.All(Directory.GetFiles(AppData, "*", SearchOption.AllDirectories), f => Assert.StartsWith(LocalBin + "/", f));
        var launched = Path.Combine(LocalBin, "launched.txt");
        // Polls 100 times at 200 ms, about 20 s, for the tool to write launched.txt.
        for (var i = 0; i < 100 && !File.Exists(launched); i++) Thread.Sleep(200);
        Assert.True(File.Exists(launched), "the launched tool wrote no launched.txt");
    }

    [Fact]
    public void NewLauncherVersionOpensWebsiteAndExits()
    {
        // The hash is arbitrary, because a differing version must stop the launcher before any
        // /bin/ request.
        WriteSite("9.9.9.9", ["LoLTool.exe md50123456789abcdef0123456789abcdef"]);

        var (exit, requests) = Run(serve: true, answer: "Update Available!");

        Assert.Equal(0, exit);
        Assert.Contains("http://www.tool-updates.example", File.ReadAllText(BrowserLog));
        Assert.DoesNotContain(requests, r => r.Contains("/bin/"));
    }

    [Fact]
    public void UnreachableServerEndsWithError()
    {
        // With no server, nothing listens on the proxy port, so the connection fails.
        var (exit, _) = Run(serve: false, answer: "Can't Connect to tool-updates.example!");

        Assert.Equal(255, exit);
    }

    [Fact]
    public void FailedDownloadEndsWithError()
    {
        // missing.txt is absent from Site/bin, so the server answers 404.
        WriteSite(LauncherVersion(), ["missing.txt md50123456789abcdef0123456789abcdef"]);

        var (exit, requests) = Run(serve: true, answer: "Can't Connect to tool-updates.example!");

        Assert.Equal(255, exit);
        Assert.Contains("GET /bin/missing.txt 404", requests);
        Assert.False(File.Exists(Path.Combine(LocalBin, "missing.txt")));
    }

    [Fact]
    public void FailedInstallEndsWithErrorAndDoesNotLaunch()
    {
        Directory.CreateDirectory(Path.Combine(Site, "bin"));
        File.WriteAllText(Path.Combine(Site, "bin", "readme.txt"), "read me");
        WriteSite(LauncherVersion(), ["readme.txt md5" + Md5(Path.Combine(Site, "bin", "readme.txt"))]);
        // A folder occupies the install path, so the download succeeds but writing the file fails.
        // The tool files are present, so any launch would leave launched.txt.
        Directory.CreateDirectory(Path.Combine(LocalBin, "readme.txt"));
        CopyToolStandIn(LocalBin);

        var (exit, requests) = Run(serve: true, answer: "Can't Connect to tool-updates.example!");

        Assert.Equal(255, exit);
        Assert.Contains("GET /bin/readme.txt 200", requests);
        Assert.False(File.Exists(Path.Combine(LocalBin, "launched.txt")));
    }

    (int exit, List<string> requests) Run(bool serve, string? answer)
    {
        // Message boxes and xdotool both need an X display.
        Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "no DISPLAY: run under xvfb-run -a");
        var port = FreePort();
        var requests = new List<string>();
        Process? server = null;
        if (serve)
        {
            // Each line the server prints is collected into requests.
            server = Start("dotnet", [Path.Combine(Top, "stubs/UpdateServer/bin/Debug/net10.0/UpdateServer.dll"), Site, port.ToString()], null, requests);
            // Waits until the server accepts connections, so the launcher does not meet a refused
            // connection by mistake.
            WaitForPort(port);
        }
        var browser = Path.Combine(_work, "browser");
        Directory.CreateDirectory(Path.Combine(browser, "http:"));
        File.CreateSymbolicLink(Path.Combine(browser, "http:", "www.tool-updates.example"), Path.Combine(Top, "stubs/browser"));
        Directory.CreateDirectory(AppData);
        // http_proxy sends every HTTP request through the local server; when serve is false,
        // nothing listens on that port.
        var launcher = Start("mono", [Path.Combine(Top, "src/bin/Debug/net48/lt-launcher.exe")], new()
        {
            ["XDG_CONFIG_HOME"] = AppData,
            ["http_proxy"] = $"http://127.0.0.1:{port}",
            ["PATH"] = browser + ":" + Environment.GetEnvironmentVariable("PATH"),
            ["BROWSER_LOG"] = BrowserLog,
        }, null);
        try
        {
            // a Return that comes before the box takes keys is lost: press it again while the launcher runs
            for (var tries = 0; answer != null && tries < 3 && !launcher.HasExited; tries++)
            {
                // Waits for a window with the given title, pauses 0.5 s, focuses it and presses
                // Return. Each attempt is capped at 60 s.
                WaitOrKill(Start("xdotool", ["search", "--sync", "--name", answer, "sleep", "0.5", "windowfocus", "--sync", "key", "Return"], null, null), answer);
                launcher.WaitForExit(5_000);
            }
            // Also the only wait when no box is expected.
            WaitOrKill(launcher, "the launcher");
            return (launcher.ExitCode, requests);
        }
        finally
        {
            // Runs even when an assertion fails. The server loops forever, so it is always killed,
            // and waited for so it is gone before the next test.
            if (!launcher.HasExited) launcher.Kill(true);
            if (server != null)
            {
                server.Kill(true);
                server.WaitForExit();
            }
        }
    }

    /// <summary>
    /// Served as /data/launcher-version.txt and /data/file_list.txt, one list entry per line.
    /// </summary>
    void WriteSite(string version, IEnumerable<string> fileList)
    {
        Directory.CreateDirectory(Path.Combine(Site, "data"));
        File.WriteAllText(Path.Combine(Site, "data", "launcher-version.txt"), version);
        File.WriteAllLines(Path.Combine(Site, "data", "file_list.txt"), fileList);
    }

    /// <summary>
    /// Copies only the top-level build output. File.Copy throws if a name already exists in the
    /// target folder.
    /// </summary>
    static void CopyToolStandIn(string folder)
    {
        foreach (var file in Directory.GetFiles(Path.Combine(Top, "stubs/LoLTool/bin/Debug/net48")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
    }

    static Process Start(string program, string[] args, Dictionary<string, string>? env, List<string>? output)
    {
        // Output is redirected only when a list is given to collect it.
        var start = new ProcessStartInfo(program, args) { RedirectStandardOutput = output != null };
        foreach (var (name, value) in env ?? []) start.Environment[name] = value;
        var process = Process.Start(start)!;
        if (output != null)
        {
            // Handlers run on pool threads, hence the lock. Null Data marks the end of the stream.
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.BeginOutputReadLine();
        }
        return process;
    }

    static void WaitOrKill(Process process, string what)
    {
        // On timeout the whole process tree is killed and the test fails.
        if (process.WaitForExit(60_000)) return;
        process.Kill(true);
        Assert.Fail($"{what} did not finish within 60 s");
    }

    static void WaitForPort(int port)
    {
        // Tries 100 times with 200 ms pauses, about 20 s in all.
        for (var i = 0; i < 100; i++)
        {
            try { using var client = new TcpClient("127.0.0.1", port); return; }
            catch (SocketException) { Thread.Sleep(200); }
        }
        Assert.Fail($"the update server did not listen on {port}");
    }

    static int FreePort()
    {
        // Port 0 lets the OS choose a free port. It is released again so the server can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Lowercase hex, the form that follows "md5" in file_list.txt.
    /// </summary>
    static string Md5(string path) => Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(path)));

    /// <summary>
    /// Reads the VERSION constant from the launcher's source, so tests can serve the launcher's
    /// current version.
    /// </summary>
    static string LauncherVersion() =>
        Regex.Match(File.ReadAllText(Path.Combine(Top, "src/Form1.cs")), "const string VERSION = \"(.*)\";").Groups[1].Value;

    static string FindTop(string folder) =>
        File.Exists(Path.Combine(folder, "lt-launcher.slnx")) ? folder : FindTop(Path.GetDirectoryName(folder)!);
}
