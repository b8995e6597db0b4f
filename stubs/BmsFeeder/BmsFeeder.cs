// A stand-in for the banner server, an ad service that is not rebuilt here: it serves a folder on
// 127.0.0.1. GET .../csp?app=A sends FOLDER/A.xml, GET .../images?id=I sends FOLDER/images/I;
// anything else, a missing file or a name that leaves its folder gets 404.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

public sealed class BmsFeeder : IDisposable
{
    private readonly HttpListener m_listener = new HttpListener();
    private readonly string m_folder;

    public BmsFeeder(string folder, int port)
    {
        m_folder = Path.GetFullPath(folder);
        m_listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        m_listener.Start();
        Task.Run(Serve);
    }

    public static void Main(string[] args)
    {
        using var feeder = new BmsFeeder(args[0], int.Parse(args[1]));
        Console.WriteLine($"Serving {feeder.m_folder} on http://127.0.0.1:{args[1]}/");
        Thread.Sleep(Timeout.Infinite);
    }

    private void Serve()
    {
        while (m_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = m_listener.GetContext();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return;
            }

            var request = context.Request;
            var path = request.Url.AbsolutePath;
            var file = request.HttpMethod != "GET" ? null
                : path.EndsWith("/csp") ? Inside(m_folder, request.QueryString["app"] + ".xml")
                : path.EndsWith("/images") ? Inside(Path.Combine(m_folder, "images"), request.QueryString["id"])
                : null;
            context.Response.StatusCode = file == null ? 404 : 200;
            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} {context.Response.StatusCode}");
            if (file != null)
            {
                var body = File.ReadAllBytes(file);
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }
    }

    private static string Inside(string folder, string name)
    {
        var full = Path.GetFullPath(Path.Combine(folder, name ?? ""));
        return full.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(full) ? full : null;
    }

    public void Dispose()
    {
        m_listener.Close();
    }
}
