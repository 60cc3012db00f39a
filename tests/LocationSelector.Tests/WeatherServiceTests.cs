/*
 * Runs WeatherService against the server process that ClimateServerFixture starts. IClassFixture
 * creates the fixture once, before any test here runs, so CLIMATE_SERVER_URL is already set. The
 * expected ids, distances and values depend on the station file that server reads. The failure
 * tests expect a server refusal to come back as an InvalidOperationException.
 */
using System;
using System.IO;
using System.Linq;
using Copy.ClimateData.ThorServiceV2;
using WeatherServiceLibrary;
using Xunit;

namespace LocationSelector.Tests
{
    public class WeatherServiceTests : IClassFixture<ClimateServerFixture>
    {
        [Fact]
        public void DownloadWeatherFiles_LeavesTheNearestStationsWeatherFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            WeatherService.DownloadWeatherFiles(folder, "42.36", "-71.01");
            // A second download into the same folder replaces the earlier file.
            WeatherService.DownloadWeatherFiles(folder, "42.36", "-71.01");

            Assert.StartsWith("725090,Boston Logan", File.ReadAllText(Path.Combine(folder, "725090.csv")));
            // No weather.zip may remain, so the download must unpack the archive and remove it.
            Assert.False(File.Exists(Path.Combine(folder, "weather.zip")));
        }

        [Fact]
        public void GetStations_ReturnsAsManyAsAskedNearestFirstInMiles()
        {
            Station[] stations = WeatherService.GetStations(42.4148635864258, -71.2580718994141, 2);

            // The ids come back nearest first, and there are exactly two because 2 was asked for.
            Assert.Equal(new[] { 744904, 725090 }, stations.Select(s => s.Id));
            // The ranges leave room for rounding in the great-circle distance.
            Assert.InRange(stations[0].Distance, 4.0, 4.25);
            Assert.InRange(stations[1].Distance, 13.1, 13.35);
            Assert.Equal(new[] { 2005, 2012 }, stations[1].DataYears);
        }

        [Fact]
        public void GetLoadCalcWx_ReturnsTheMonthlyAndWinterValues()
        {
            LoadCalcWx wx = WeatherService.GetLoadCalcWx(725090, 2012);

            Assert.Equal(12, wx.coolingDryBulb.Length);
            // Index 6 is the seventh month, because the arrays start at month one.
            Assert.Equal(34.4, wx.coolingDryBulb[6]);
            Assert.Equal(23.9, wx.coolingWetBulb[6]);
            Assert.Equal(8.9, wx.meanDailyRange[6]);
            Assert.Equal(-14.4, wx.heatingDryBulb);
            Assert.Equal(6, wx.elevation);
        }

        [Fact]
        public void RefusedSearch_SurfacesTheServersMessage()
        {
            // Neither "north" nor "west" parses as a number, so the search is refused, and its
            // message naming the LAT|LNG form must reach the exception.
            var ex = Assert.Throws<InvalidOperationException>(() => WeatherService.DownloadWeatherFiles(Path.GetTempPath(), "north", "west"));
            Assert.Contains("LAT|LNG", ex.Message);
        }

        [Fact]
        public void UnknownStationOrYear_Throws()
        {
            var ex = Assert.Throws<InvalidOperationException>(() => WeatherService.GetLoadCalcWx(999999, 2012));
            Assert.Contains("Unknown station", ex.Message);
            // Station 725090 has data only for 2005 and 2012, so asking for 1990 fails as well.
            Assert.Throws<InvalidOperationException>(() => WeatherService.GetLoadCalcWx(725090, 1990));
        }
    }
}
