// STAND-IN: the real climate server and map page can't be had here. This small server answers the
// calls that WeatherServiceLibrary makes, from its own station file (stations.json beside it), serves
// the stand-in map page (map.html beside it) and listens on loopback only. Start it with its
// listening prefix as the first argument.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClimateServer
{
    public static class Program
    {
        private const double EARTH_RADIUS_MILES = 3958.8;

        private static JArray s_stations;

        public static int Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8080/";
            if (!new Uri(prefix).IsLoopback)
            {
                Console.Error.WriteLine("The stand-in climate server listens on loopback only, not on " + prefix);
                return 1;
            }
            s_stations = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stations.json")));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    SendMessage(context.Response, 500, ex.Message);
                }
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            if (path.Length == 1 && path[0] == "map.html")
            {
                Send(response, 200, "text/html", File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "map.html")));
            }
            else if (path.Length == 2 && path[0] == "meta" && path[1] == "v1")
            {
                Search(request.QueryString["search"], request.QueryString["count"], response);
            }
            else if (path.Length == 4 && path[0] == "data" && path[1] == "v1")
            {
                JObject station = s_stations.Children<JObject>().FirstOrDefault(s => (string)s["id"] == path[2]);
                if (station == null)
                {
                    SendMessage(response, 404, "Unknown station: " + path[2]);
                }
                else if (path[3] == "zip")
                {
                    Send(response, 200, "application/zip", WeatherFileZip(station));
                }
                else if (path[3] == "loadcalc")
                {
                    LoadCalc(station, request.QueryString["year"], response);
                }
                else
                {
                    SendMessage(response, 404, "Unknown data: " + path[3]);
                }
            }
            else
            {
                SendMessage(response, 404, "Not found: " + request.Url.AbsolutePath);
            }
        }

        // search is "LAT|LNG" in degrees; the answer lists the count nearest stations, nearest first.
        private static void Search(string search, string count, HttpListenerResponse response)
        {
            string[] point = (search ?? "").Split('|');
            double latitude = 0, longitude = 0;
            if (point.Length != 2 ||
                !double.TryParse(point[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude) ||
                !double.TryParse(point[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                SendMessage(response, 400, "The search must be a latitude and a longitude as LAT|LNG, not: " + search);
                return;
            }

            int nCount;
            if (!int.TryParse(count, out nCount)) nCount = 10;
            JArray result = new JArray(s_stations.Children<JObject>()
                .Select(s => new JObject(
                    new JProperty("id", s["id"]),
                    new JProperty("latitude", s["latitude"]),
                    new JProperty("longitude", s["longitude"]),
                    new JProperty("elevation", s["elevation"]),
                    new JProperty("dataYears", s["dataYears"]),
                    new JProperty("distance", DistanceInMiles(latitude, longitude, (double)s["latitude"], (double)s["longitude"]))))
                .OrderBy(s => (double)s["distance"])
                .Take(nCount));
            SendJson(response, 200, new JObject(new JProperty("result", result)));
        }

        // Great-circle distance by the haversine formula.
        private static double DistanceInMiles(double lat1, double lng1, double lat2, double lng2)
        {
            double toRadians = Math.PI / 180.0;
            double h = Math.Pow(Math.Sin((lat2 - lat1) * toRadians / 2), 2) +
                       Math.Cos(lat1 * toRadians) * Math.Cos(lat2 * toRadians) * Math.Pow(Math.Sin((lng2 - lng1) * toRadians / 2), 2);
            return 2 * EARTH_RADIUS_MILES * Math.Asin(Math.Sqrt(h));
        }

        private static void LoadCalc(JObject station, string year, HttpListenerResponse response)
        {
            if (!station["dataYears"].Any(y => (string)y == year))
            {
                SendMessage(response, 404, "Station " + station["id"] + " has no data for the year " + year);
                return;
            }
            JObject wx = new JObject();
            foreach (string name in new[] { "coolingDryBulb", "coolingWetBulb", "meanDailyRange", "elevation", "heatingDryBulb", "clearness" })
            {
                wx[name] = station[name];
            }
            SendJson(response, 200, wx);
        }

        // The station's weather file, ID.csv: its place, then one line of design values a month.
        private static byte[] WeatherFileZip(JObject station)
        {
            StringBuilder file = new StringBuilder();
            file.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", station["id"], station["name"], station["latitude"], station["longitude"], station["elevation"]));
            file.AppendLine("month,coolingDryBulb,coolingWetBulb,meanDailyRange");
            for (int month = 0; month < 12; month++)
            {
                file.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", month + 1,
                    station["coolingDryBulb"][month], station["coolingWetBulb"][month], station["meanDailyRange"][month]));
            }

            using (MemoryStream zip = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create))
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(station["id"] + ".csv").Open()))
                {
                    writer.Write(file.ToString());
                }
                return zip.ToArray();
            }
        }

        private static void SendMessage(HttpListenerResponse response, int status, string message)
        {
            SendJson(response, status, new JObject(new JProperty("message", message)));
        }

        private static void SendJson(HttpListenerResponse response, int status, JToken json)
        {
            Send(response, status, "application/json", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
