using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Quavefen.Tests;

/// <summary>
/// The network between a phone session and the service stand-in: a proxy that passes everything on and keeps what
/// the phone sent. It can hand downloads on 100 bytes at a time, as a slow network would, and answer the requests
/// for one path itself with a body that is not JSON, as a broken server would.
/// </summary>
public sealed class Relay
{
    private const string NotJson = "HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 8\r\nConnection: close\r\n\r\nnot json";

    private readonly StringBuilder _sent = new();

    /// <summary>The settings that point a phone session at the relay.</summary>
    public Dictionary<string, string> Env { get; }

    /// <summary>All that the phone has sent so far, as text.</summary>
    public string Sent
    {
        get { lock (_sent) return _sent.ToString(); }
    }

    public Relay(bool slowDownloads = false, string brokenPath = null)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var service = new Uri(ServiceStandIn.Env["HTTP_PROXY"]);
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using var phone = client;
                    using var server = new TcpClient();
                    await server.ConnectAsync(service.Host, service.Port);
                    bool slow = false, broken = false;
                    await Task.WhenAny(Pump(phone.GetStream(), server.GetStream(), async text =>
                        {
                            lock (_sent) _sent.Append(text);
                            slow |= slowDownloads && text.Contains("dictlib/download");
                            if (!broken && brokenPath != null && text.Contains(brokenPath))
                            {
                                broken = true;
                                await phone.GetStream().WriteAsync(Encoding.ASCII.GetBytes(NotJson));
                            }
                            return !broken;
                        }, () => false),
                        Pump(server.GetStream(), phone.GetStream(), _ => Task.FromResult(true), () => slow));
                });
            }
        });
        Env = new Dictionary<string, string>(ServiceStandIn.Env);
        Env["HTTP_PROXY"] = Env["HTTPS_PROXY"] = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Passes what comes on while <paramref name="pass"/> agrees. While <paramref name="slow"/> holds, it pauses after
    /// each 100 bytes and between an answer's headers and its body.
    /// </summary>
    private static async Task Pump(Stream from, Stream to, Func<string, Task<bool>> pass, Func<bool> slow)
    {
        var buffer = new byte[100];
        int n;
        while ((n = await from.ReadAsync(buffer)) > 0)
        {
            var text = Encoding.ASCII.GetString(buffer, 0, n);
            if (!await pass(text)) continue;
            var body = slow() ? text.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4 : 0;
            if (body > 4 && body < n)
            {
                await to.WriteAsync(buffer, 0, body);
                await Task.Delay(400);
            }
            else
            {
                body = 0;
            }
            await to.WriteAsync(buffer, body, n - body);
            if (slow()) await Task.Delay(400);
        }
    }
}
