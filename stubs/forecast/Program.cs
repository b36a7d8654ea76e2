/*
 * Stand-in for the public forecast service that ApiClient asks (that service can't be reached
 * here). It listens on 127.0.0.1 and answers GET /metno-wdb2ts/locationforecast?lat=..;long=..
 * with a forecast document holding the temperature and humidity it was given; any other path, or
 * a request without lat and long, answers 404. It takes the request in origin form and in the
 * absolute form a client sends to a proxy, so http_proxy=http://127.0.0.1:PORT brings ApiClient's
 * request here with no change to its code.
 * Usage: forecast <port> [temperature] [humidity]   (a reading left out is left out of the document)
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ForecastStub
{
    public class Forecast
    {
        public const string Path = "/metno-wdb2ts/locationforecast";
        public string Temperature, Humidity;
        private readonly TcpListener listener;

        public Forecast(int port, string temperature, string humidity)
        {
            Temperature = temperature;
            Humidity = humidity;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public string Document(string lat, string lon)
        {
            var doc = new StringBuilder();
            doc.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<weatherdata>\n <product class=\"pointData\">\n");
            doc.Append("  <time datatype=\"forecast\">\n   <location latitude=\"" + lat + "\" longitude=\"" + lon + "\">\n");
            if (Temperature != null)
                doc.Append("    <temperature id=\"TTT\" unit=\"celsius\" value=\"" + Temperature + "\"/>\n    <windDirection id=\"dd\" deg=\"0\" name=\"N\"/>\n");
            if (Humidity != null)
                doc.Append("    <humidity value=\"" + Humidity + "\" unit=\"percent\"/>\n    <pressure id=\"pr\" unit=\"hPa\" value=\"1013.0\"/>\n");
            doc.Append("   </location>\n  </time>\n  <time datatype=\"forecast\">\n   <location latitude=\"" + lat + "\" longitude=\"" + lon + "\">\n");
            doc.Append("    <symbol id=\"Cloud\" number=\"4\"/>\n   </location>\n  </time>\n </product>\n</weatherdata>\n");
            return doc.ToString();
        }

        /// <summary>
        /// Gives the status and body for one request target.
        /// </summary>
        public (int, string) Answer(string target)
        {
            if (target.StartsWith("http://"))
            {
                int slash = target.IndexOf('/', "http://".Length);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            int q = target.IndexOf('?');
            string path = q < 0 ? target : target.Substring(0, q);
            string lat = null, lon = null;
            foreach (string p in (q < 0 ? "" : target.Substring(q + 1)).Split(';', '&'))
            {
                if (p.StartsWith("lat=")) lat = p.Substring(4);
                if (p.StartsWith("long=")) lon = p.Substring(5);
            }
            if (path != Path || string.IsNullOrEmpty(lat) || string.IsNullOrEmpty(lon)) return (404, "Not Found\n");
            return (200, Document(lat, lon));
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                (int status, string body) = request.Length >= 2 && request[0] == "GET" ? Answer(request[1]) : (404, "Not Found\n");
                Console.WriteLine((request.Length >= 2 ? request[1] : "?") + " -> " + status);
                byte[] content = Encoding.UTF8.GetBytes(body);
                string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: "
                              + content.Length + "\r\nConnection: close\r\n\r\n";
                stream.Write(Encoding.ASCII.GetBytes(head));
                stream.Write(content);
            }
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: forecast <port> [temperature] [humidity]");
                Environment.Exit(2);
            }
            var forecast = new Forecast(int.Parse(args[0]), args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null);
            forecast.Start();
            Console.WriteLine("forecast stand-in on 127.0.0.1:" + forecast.Port);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
