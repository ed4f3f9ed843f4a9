using System.Diagnostics;

namespace Quavefen.Tests;

/// <summary>
/// The one stand-in web service (stubs/Server), started once on loopback for the whole test run, with the settings
/// that point a phone session at it (proxy and the certificate it presents for https hosts).
/// </summary>
public static class ServiceStandIn
{
    private static readonly Lazy<Dictionary<string, string>> Settings = new(Start);

    public static IDictionary<string, string> Env => Settings.Value;

    private static Dictionary<string, string> Start()
    {
        var dir = Directory.CreateTempSubdirectory("quavefen-server-").FullName;
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (var arg in new[] { PhoneSession.Built("Server", "QuavefenServer.dll"), "--port", "0", "--data", dir, "--ca", Path.Combine(dir, "ca.pem") })
            info.ArgumentList.Add(arg);
        var server = Process.Start(info);
        server.ErrorDataReceived += (_, _) => { };
        server.BeginErrorReadLine();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { if (!server.HasExited) server.Kill(true); };
        string line, port = null, ca = null;
        while (ca == null && (line = server.StandardOutput.ReadLine()) != null)
        {
            if (line.StartsWith("PORT=")) port = line[5..];
            if (line.StartsWith("CA=")) ca = line[3..];
        }
        var proxy = "http://127.0.0.1:" + port;
        return new Dictionary<string, string> { ["HTTP_PROXY"] = proxy, ["HTTPS_PROXY"] = proxy, ["SSL_CERT_FILE"] = ca, ["NO_PROXY"] = "" };
    }
}
