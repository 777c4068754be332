// Stand-in for the app's server: answers GET /v1/alipay/auth and /v1/alipay/pay on 127.0.0.1.
// A bundle named in FLIPBOOK_BUNDLES (comma-separated; com.example.family when it is not set) gets
// status_code 0 and an info string built from the bundle; no bundle gets 10001, any other 10002.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

public static class AppServer
{
    /// <summary>Starts listening on a free port and gives back its base URL.</summary>
    public static string Start()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static void Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            var uri = new Uri("http://localhost" + reader.ReadLine().Split(' ')[1]);
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            var kind = uri.AbsolutePath == "/v1/alipay/auth" ? "auth" : uri.AbsolutePath == "/v1/alipay/pay" ? "pay" : null;
            var body = kind == null ? "" : Answer(kind, HttpUtility.ParseQueryString(uri.Query)["bundle"]);
            var bytes = Encoding.UTF8.GetBytes(body);
            var head = (kind == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") +
                "\r\nContent-Type: application/json\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n";
            stream.Write(Encoding.ASCII.GetBytes(head));
            stream.Write(bytes);
        }
    }

    static string Answer(string kind, string bundle)
    {
        var known = (Environment.GetEnvironmentVariable("FLIPBOOK_BUNDLES") ?? "com.example.family").Split(',');
        if (string.IsNullOrEmpty(bundle)) return "{\"status_code\":10001}";
        if (!known.Contains(bundle)) return "{\"status_code\":10002}";
        return "{\"status_code\":0,\"result\":{\"" + kind + "_info\":\"" + kind + "_info for " + bundle + "\"}}";
    }
}
