/*
 * Fetches weather data from a climate server whose base address comes from the CLIMATE_SERVER_URL
 * environment variable. The station download searches for stations near a point, takes the first
 * one found, saves that station's zip into the target folder, unpacks it there and deletes the
 * zip. GetStations and GetLoadCalcWx share GetJson, which blocks on one HTTP GET and parses the
 * body as JSON. Failed answers to the station search and to GetJson go through ServerError, which
 * prefers the server's own message field.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Copy.ClimateData.ThorServiceV2;

namespace WeatherServiceLibrary
{
    public class WeatherResult
    {
        public System.Collections.Generic.IList<WeatherStation> result { get; set; }
    }

    public class WeatherStation
    {
        public int id { get; set; }
    }

    public class ResponseMessage
    {
        public string message { get; set; }
    }

    /// <summary>
    /// The public API for the weather service.
    /// </summary>
    public class WeatherService
    {
        /// <summary>
        /// Read once, when the class is first used. Queries starting with "/" resolve against the
        /// host root, dropping any path in this address, while "data/v1/..." resolves under the
        /// address's last "/".
        /// </summary>
        private static readonly Uri m_climateServerUrl = new Uri(Environment.GetEnvironmentVariable("CLIMATE_SERVER_URL") ?? "http://climate-server.example/");

        /// <summary>
        /// Downloads the weather files for the climate server.
        /// </summary>
        /// <param name="targetPath">The target path to which to save the file.</param>
        public static void DownloadWeatherFiles(string targetPath, string latitude, string longitude)
        {
            // The async work runs on the thread pool before blocking, so a caller with a
            // synchronization context isn't waiting on a continuation that needs its own thread.
            Task.Run(async () => await DownloadWeatherFilesAsync(targetPath, latitude, longitude)).GetAwaiter().GetResult();
        }

        public static async Task DownloadWeatherFilesAsync(string targetPath, string latitude, string longitude)
        {
            string weatherZipPath = Path.Combine(targetPath, "weather.zip");
            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(120);

                // The search term is latitude and longitude joined by "|", the form GetStations
                // also builds; up to ten stations are asked for but only the first is used.
                var response = await client.GetAsync(new Uri(m_climateServerUrl, "/meta/v1/?fileformat=zip&count=10&search=" + latitude + "|" + longitude)).ConfigureAwait(false);
                if (response == null)
                {
                    throw new System.InvalidOperationException("Failed to access the climate server for the station list.");
                }
                else
                {
                    if (response.IsSuccessStatusCode == false)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        throw ServerError(response, json);
                    }
                }

                string content = await response.Content.ReadAsStringAsync();
                WeatherResult searchResult = JsonConvert.DeserializeObject<WeatherResult>(content);
                // An empty station list ends the download here, before anything is written to the
                // target folder.
                if (searchResult == null || searchResult.result == null || searchResult.result.Count == 0)
                {
                    throw new System.InvalidOperationException("Failed to get the weather station result.");
                }

                WeatherStation station = searchResult.result.First();
                response = await client.GetAsync(new Uri(m_climateServerUrl, $"data/v1/{station.id}/zip/")).ConfigureAwait(false);
                if (response == null)
                {
                    throw new System.InvalidOperationException("Failed to access the climate server for the station weather file.");
                }
                else
                {
                    if (response.IsSuccessStatusCode == false)
                    {
                        throw new System.InvalidOperationException($"Error getting zip file from climate server for station id : {station.id}. {await response.Content.ReadAsStringAsync()}");
                    }
                }

                // FileMode.Create overwrites an earlier weather.zip; the stream is disposed when
                // the client block closes, so the file is complete and free before ZipFile reopens
                // it below.
                using var fileStream = File.Open(weatherZipPath, FileMode.Create);
                await response.Content.CopyToAsync(fileStream);
            }

            using (var archive = ZipFile.OpenRead(weatherZipPath))
            {
                // Each file replaces the one an earlier download left; an entry that would land
                // outside the target folder is refused, as ExtractToDirectory does.
                string targetRoot = Path.GetFullPath(targetPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // A full path is built per entry so ".." segments are resolved before the
                    // prefix test; for a root of "C:\wx\", an entry "..\x.epw" becomes "C:\x.epw"
                    // and is refused.
                    string entryPath = Path.GetFullPath(Path.Combine(targetRoot, entry.FullName));
                    // The root ends in a separator, so a sibling such as "C:\wx2\a.epw" doesn't
                    // match "C:\wx\" by prefix alone.
                    if (!entryPath.StartsWith(targetRoot, StringComparison.Ordinal))
                    {
                        throw new IOException($"The weather file {entry.FullName} lies outside the target folder.");
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                    // An entry with an empty Name is a folder entry; the CreateDirectory call
                    // above already made it, so only file entries are extracted.
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(entryPath, true);
                    }
                }
            }

            // Reached only after every entry is extracted; if extraction throws, the zip stays in
            // the target folder.
            File.Delete(weatherZipPath);
        }

        /// <summary>
        /// Gets the stations nearest to a point, nearest first, with their distance in miles.
        /// </summary>
        public static Station[] GetStations(double latitude, double longitude, int count)
        {
            // The invariant culture keeps the decimal point, so 40.5 isn't sent as "40,5" under
            // cultures that use a comma.
            string search = latitude.ToString(CultureInfo.InvariantCulture) + "|" + longitude.ToString(CultureInfo.InvariantCulture);
            return GetJson($"/meta/v1/?count={count}&search={search}")["result"].ToObject<Station[]>();
        }

        /// <summary>
        /// Gets the design climate data of a station for one of its data years.
        /// </summary>
        public static LoadCalcWx GetLoadCalcWx(int stationID, int year)
        {
            return GetJson($"data/v1/{stationID}/loadcalc/?year={year}").ToObject<LoadCalcWx>();
        }

        private static JToken GetJson(string query)
        {
            return Task.Run(async () =>
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(120);

                    var response = await client.GetAsync(new Uri(m_climateServerUrl, query)).ConfigureAwait(false);
                    // The body is read before the status check so a failed answer's text can reach
                    // ServerError.
                    string json = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode == false)
                    {
                        throw ServerError(response, json);
                    }
                    return JToken.Parse(json);
                }
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The server's own message when its answer holds one; otherwise, such as for an HTML
        /// error page, the status code.
        /// </summary>
        private static InvalidOperationException ServerError(HttpResponseMessage response, string json)
        {
            // A body that isn't JSON, such as an HTML page, throws JsonException, which is
            // swallowed so the status-code text is used instead.
            ResponseMessage err = null;
            try
            {
                err = JsonConvert.DeserializeObject<ResponseMessage>(json);
            }
            catch (JsonException)
            {
            }
            // A missing or null message field also falls back, for example to "The climate server
            // answered 503 Service Unavailable."
            return new System.InvalidOperationException(err?.message ?? $"The climate server answered {(int)response.StatusCode} {response.ReasonPhrase}.");
        }
    }
}
