// Starts the loopback stand-in for TestDownload's server: dotnet run --project stubs/DownloadTestServer -- <port>
using System;
using System.Threading;

namespace DownloadTestServer;

public static class Program
{
    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 8081;
        using var server = new BytesServer(port);
        Console.WriteLine($"Serving /bytes/{{n}} on http://127.0.0.1:{port}/ (Ctrl+C to stop)");
        Thread.Sleep(Timeout.Infinite);
    }
}
