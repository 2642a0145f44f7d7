// Stand-in for the public HTTP test server that TestDownload names: a loopback HTTP/1.1 server
// answering GET /bytes/{n} with n bytes (the same bytes for the same n), honouring a single Range.
// Each connection serves one request and is then closed.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DownloadTestServer;

public sealed class BytesServer : IDisposable
{
    private readonly TcpListener _listener;

    /// <summary>
    /// The port listened on; port 0 asks the system for a free one.
    /// </summary>
    public int Port { get; }

    public BytesServer(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = Task.Run(AcceptLoop);
    }

    /// <summary>
    /// The body served for /bytes/{n}.
    /// </summary>
    public static byte[] Content(int length)
    {
        var bytes = new byte[length];
        new Random(length).NextBytes(bytes);
        return bytes;
    }

    private async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => Serve(client));
        }
    }

    private static async Task Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var requestLine = await reader.ReadLineAsync() ?? "";
                string? range = null;
                string? line;
                while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync()))
                {
                    if (line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase))
                        range = line.Substring(6).Trim();
                }

                var parts = requestLine.Split(' ');
                if (parts.Length < 2 || parts[0] != "GET" || !parts[1].StartsWith("/bytes/") || !int.TryParse(parts[1].Substring(7), out var length) || length < 0)
                {
                    await WriteHead(stream, "404 Not Found", "Content-Length: 0");
                    return;
                }

                long start = 0, end = length - 1;
                var status = "200 OK";
                var headers = "";
                if (range != null && range.StartsWith("bytes="))
                {
                    var bounds = range.Substring(6).Split('-');
                    // A suffix range longer than the body gets 416 Range Not Satisfiable here: for
                    // bytes=-20 on /bytes/10, start is 10 - 20 = -10, which fails the check below.
                    // RFC 7233 instead serves the whole body when the suffix is longer than the
                    // body.
                    start = bounds[0] == "" ? length - long.Parse(bounds[1]) : long.Parse(bounds[0]);
                    if (bounds[0] != "" && bounds[1] != "")
                        end = Math.Min(end, long.Parse(bounds[1]));
                    if (start < 0 || start >= length || start > end)
                    {
                        await WriteHead(stream, "416 Range Not Satisfiable", $"Content-Range: bytes */{length}\r\nContent-Length: 0");
                        return;
                    }
                    status = "206 Partial Content";
                    headers = $"Content-Range: bytes {start}-{end}/{length}\r\n";
                }

                await WriteHead(stream, status, headers + $"Content-Type: application/octet-stream\r\nContent-Length: {end - start + 1}");
                await stream.WriteAsync(Content(length).AsMemory((int)start, (int)(end - start + 1)));
            }
            catch (Exception)
            {
                // The client went away; nothing to answer.
            }
        }
    }

    private static Task WriteHead(Stream stream, string status, string headers)
    {
        var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\n{headers}\r\nConnection: close\r\n\r\n");
        return stream.WriteAsync(head, 0, head.Length);
    }

    public void Dispose() => _listener.Stop();
}
