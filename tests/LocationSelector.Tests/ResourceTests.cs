/*
 * Reads the control's source through a path built from this test file's build-time location and
 * pulls every literal GetString key out of it with a regex. It then checks each key against the
 * resources. Other tests check the time zone bitmap through ETimeZoneManager and check that an
 * embedded image can be saved as a PNG.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using EcotectUtilities;
using LocationSelectorCtrlRes;
using Xunit;

namespace LocationSelector.Tests
{
    public class ResourceTests
    {
        /// <summary>
        /// CallerFilePath is filled in at build time with this file's path, so the source tree must
        /// still be at that path when the tests run; two levels up from the test folder is the root
        /// holding src.
        /// </summary>
        private static string ControlSource([CallerFilePath] string testFile = "")
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(testFile), "..", "..", "src", "LocationSelectorCtrl", "LocationControl.xaml.cs"));
        }

        [Fact]
        public void EveryKeyTheControlReads_HasAValue_AndTheTemplatesHoldTheirPlaceholders()
        {
            LocalizationResourceWrapper resources = new LocalizationResourceWrapper();
            // The language comes from the resources themselves, so the keys are checked in the
            // preferred language the resources name.
            resources.SetLanguage(resources.GetString("LocSelCtl_Default_PreferredLanguage"));

            // Only calls whose argument is a literal made of letters and underscores are matched,
            // and a key read in several places is counted once.
            string[] keys = Regex.Matches(ControlSource(), "GetString\\(\"([A-Za-z_]+)\"\\)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToArray();
            // The count is fixed, so adding or removing a key the control reads means changing
            // this number.
            Assert.Equal(47, keys.Length);
            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty(resources.GetString(key)), key));

            Assert.Equal("<Default>", resources.GetString("LocSelCtl_Default_AngleBrackets"));
            Assert.Contains("{LocSelCtl_Msg_LoadingGoogleMaps}", resources.GetString("LocSelCtl_HTML_LoadingPleaseWait"));
            string notConnected = resources.GetString("LocSelCtl_HTML_NotConnected");
            Assert.All(new[] { "{LocSelCtl_Msg_ServiceDisrupted}", "{LocSelCtl_Msg_CheckConnection}", "{ExclamationImage}" }, p => Assert.Contains(p, notConnected));
            string badApi = resources.GetString("LocSelCtl_HTML_BadAPIConnection");
            Assert.All(new[] { "{LocSelCtl_Default_GoogleMapsUrl}", "{ExclamationImage}" }, p => Assert.Contains(p, badApi));
        }

        [Fact]
        public void TimeZonesImage_GivesTheNominalZones()
        {
            // The bitmap is static in ETimeZoneManager, so it holds for every instance made
            // afterwards.
            ETimeZoneManager.setReferenceBitmap(LocationSelectorCtrlRes.Resources.TimeZonesImage);
            ETimeZoneManager tzManager = new ETimeZoneManager();

            // Longitude -71.26 maps to x at about 30.2% of the bitmap width. A red value of 108
            // there gives (108 - 128) / 4 = -5 hours.
            Assert.Equal(-5.0, tzManager.CalculateTimeZone(42.4148635864258, -71.2580718994141));
            Assert.Equal(9.0, tzManager.CalculateTimeZone(35.69, 139.75));
            Assert.Equal(10.0, tzManager.CalculateTimeZone(-33.95, 151.17));
        }

        [Fact]
        public void ExclamationImage_SavesAsPng()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");

            ((System.Drawing.Image)new LocalizationResourceWrapper().GetImage("ExclamationImage")).Save(path, System.Drawing.Imaging.ImageFormat.Png);

            // A PNG file begins with the byte 0x89 followed by the letters PNG.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(path).Take(4).ToArray());
        }
    }
}
