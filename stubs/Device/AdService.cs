// Stand-in for the ad server that AdManager asks for its banner list: a small HTTP endpoint on 127.0.0.1
// that serves ads.json (shipped in this folder) for any region and province.
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace TalveTia.Device
{
    public static class AdService
    {
        private static string _url;

        /// <summary>Starts the service once; returns the address of its ad list.</summary>
        public static string Start()
        {
            if (_url != null) return _url;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            string json;
            using (var reader = new StreamReader(typeof(AdService).Assembly.GetManifestResourceStream("ads.json")))
            {
                json = reader.ReadToEnd();
            }
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes(json);
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return _url = $"http://127.0.0.1:{port}/wp-json/wp/v2/ad-banner/valid-list";
        }
    }
}
