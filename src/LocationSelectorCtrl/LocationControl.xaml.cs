/*
 * Hosts a web map in a WPF user control so a user can pick a project location and a nearby weather
 * station, and hands the result to the host as coordinates, time zone, a daylight-saving flag and
 * monthly climate values. The host fills the control through the set* methods and then calls
 * loadMap; a half-second timer navigates the browser to the map URL with the current name and
 * coordinates. The page calls back through the public handleJavascript_* methods and initMapData,
 * which update the shared position fields, the recent-address history stored in the registry, and
 * the station list. Selecting a station fetches its climate values from WeatherService, and the
 * host reads everything back through the get* methods, with angles in radians. Every script call
 * into the page except translateString is gated by m_bGoogleMapsPageLoaded, which only initMapData
 * sets and every navigation clears.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Drawing.Drawing2D;
using EcotectUtilities;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using LocationSelectorCtrlRes;
using Copy.ClimateData;
using WeatherServiceLibrary;

namespace LocationSelectorCtrl
{
    /// <summary>
    /// Interaction logic for LocationControl.xaml
    /// 
    /// LocationControl v1.3.0
    /// 
    /// </summary>
    public partial class LocationControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Builds a 32-character string from two fixed strings: each character of getHash, minus
        /// '0', is used as an index into getGarbage, and the character found there is shifted up by
        /// 5 code points. The result fills m_sHashValue during initialization, and
        /// setConsumerSecret can replace it.
        /// </summary>
        private class LocalizedHashValue
        {
            private string getHash()
            {
                return ("H13DM6N7O8L;<G" + "=?05" + "AB:" + "C9F@" + "2IJEK" + ">4");
            }
            private string getGarbage()
            {
                return ("CONSUMER_SECRET_PLACEHOLDER_0000");
            }
            public string getData(string key)
            {
                int index;
                string theHash = getHash();
                string garbage = getGarbage();
                string s = "";
                for (int i = 0; i < 32; i++)
                {
                    // Subtracting '0' turns the character code into an offset, so characters that
                    // sort after '9' give offsets above 9; every offset must stay inside
                    // getGarbage or the indexer throws.
                    index = theHash[i] - '0';
                    s += ((char)(garbage[index] + 5));
                }
                return s;
            }
        }

        /// <summary>
        /// Size of the three monthly arrays; month arguments to the getters and setters are
        /// zero-based, 0 to 11.
        /// </summary>
        private const int MONTHS_IN_THE_YEAR = 12;
        /// <summary>
        /// Caps both the number of stations requested and the per-station year array;
        /// updateSelectedStationData ignores any selection at index 8 or higher.
        /// </summary>
        private const int MAX_WEATHER_STATIONS = 8;

        /// <summary>
        /// Registered with the default value false; the constructor sets it to true before
        /// InitializeComponent, so the markup sees true from the start.
        /// </summary>
        public static readonly DependencyProperty ShowDaylightSavingTimeOptionProperty =
            DependencyProperty.Register(
                "ShowDaylightSavingTimeOption",
                typeof(bool),
                typeof(LocationControl));

        /// <summary>
        /// Supplies every UI string, registry name, map URL and HTML template used here; the
        /// language is switched once in InitializeAndSetDefaultValues.
        /// </summary>
        private LocalizationResourceWrapper m_pLocalizationResources = new LocalizationResourceWrapper();

        private string m_sProductKey = "";
        /// <summary>
        /// Set from LocalizedHashValue during initialization and overwritten by setConsumerSecret.
        /// </summary>
        private string m_sHashValue = "";
        private string m_sSerialNo = "";

        /// <summary>
        /// Controls both the visibility of the station panel and whether any station lookup runs;
        /// false until setProductAndSubscription says otherwise.
        /// </summary>
        private bool m_bUserHasSubscription;
        /// <summary>
        /// True only after initMapData runs and reset to false by every Navigated event, including
        /// navigations to the local error pages.
        /// </summary>
        private bool m_bGoogleMapsPageLoaded;
        /// <summary>
        /// Temp-folder file that GetExclamationImagePath writes on first use and embeds in the
        /// error pages.
        /// </summary>
        private string m_sExclamationImagePath;

        /// <summary>
        /// Last address confirmed by the map or the host; isPlaceNameVerified compares it with the
        /// combo box text to tell whether the user has typed something new.
        /// </summary>
        private string m_sLastVerifiedAddress;

        private ScriptableClass scriptableClass;

        /// <summary>
        /// Defaults in degrees; besides initializing the position, they become the search text when
        /// the address box holds only the placeholder.
        /// </summary>
        private const double m_dDefaultLatitude = 42.4148635864258;      // degrees
        private const double m_dDefaultLongitude = -71.2580718994141;   // degrees
        private const double m_dDefaultTimeZone = -5.0;                 // hours

        private string m_sGoogleMapsUrl;
        private string m_sPreferredLanguage;
        private string m_sRegistryBase;

        /// <summary>
        /// Kept in degrees internally; setLocationData converts incoming radians, and getLatitude
        /// and getLongitude convert back.
        /// </summary>
        private double m_dLatitude;   // degrees
        private double m_dLongitude;  // degrees
        private double m_dTimeZone;   // hours

        private string m_sStationName;
        /// <summary>
        /// Year chosen for the station at the same list index, filled by
        /// handleJavascript_FindClosestStations; 0 when a station lists no data years.
        /// </summary>
        private int[] m_anStationYears;
        private int m_nStationYear;

        /// <summary>
        /// Twelve monthly values, filled either from WeatherService when a station is selected or
        /// by the host through setSummerMonthValues.
        /// </summary>
        private double[] m_adSummerDryBulb;
        private double[] m_adSummerWetBulb;
        private double[] m_adMeanDailyRange;
        private double m_dWinterDryBulb;
        private double m_dClearnessNumber;
        private double m_dElevation;
        /// <summary>
        /// True labels distances in miles; false converts them to kilometres with the factor
        /// 1.609344.
        /// </summary>
        private bool m_bImperialUnits = true;

        /// <summary>
        /// Change flags the host polls; the location flag is set by handleJavascript_SetNewLocation
        /// and by setWeatherStationName and cleared by setLocationData, and the station flag is set
        /// when a different station or year is chosen.
        /// </summary>
        private bool m_bLocationChanged;
        private bool m_bStationChanged;

        private DispatcherTimer m_DelayedRedrawTimer;
        private DispatcherTimer m_LoadMapTimer;

        public LocationControl()
        {
            // Makes bindings in the control's markup resolve against its own properties, such as
            // ShowDaylightSavingTimeOption.
            DataContext = this;
            ShowDaylightSavingTimeOption = true;
            // Named elements such as comboBoxAddress are null until this runs, so every step below
            // that touches them must come after it.
            InitializeComponent();

            m_adSummerDryBulb = new double[MONTHS_IN_THE_YEAR];
            m_adSummerWetBulb = new double[MONTHS_IN_THE_YEAR];
            m_adMeanDailyRange = new double[MONTHS_IN_THE_YEAR];
            // ComboBox has no event for changes to its editable text, so a property descriptor
            // watches TextProperty instead; it fires for typed and programmatic changes alike,
            // which keeps the placeholder styling in sync.
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(ComboBox.TextProperty, typeof(ComboBox));

            dpd.AddValueChanged(comboBoxAddress, comboBoxAddress_TextChanged);

            // Loads the defaults, the address history from the registry and the localized labels,
            // and shows the loading page before either timer exists.
            InitializeAndSetDefaultValues();

            // The timer for initializing the web page
            m_LoadMapTimer = new DispatcherTimer();
            // Loading is deferred by half a second and fired once; loadMapTimer_Tick stops the
            // timer before loading the page.
            m_LoadMapTimer.Interval = TimeSpan.FromSeconds(0.5);
            // The timer is only created here; loadMap starts it.
            m_LoadMapTimer.Tick += loadMapTimer_Tick;

            // The timer for redrawing the (very small corner of the) map after the user is done resizing the window
            m_DelayedRedrawTimer = new DispatcherTimer();
            m_DelayedRedrawTimer.Interval = TimeSpan.FromSeconds(0.5);
            // Started by delayedRedraw on each browser resize; redrawTimer_Tick stops it after a
            // single tick.
            m_DelayedRedrawTimer.Tick += redrawTimer_Tick;
        }

        /// <summary>
        /// Writes the recent-address list back under the same numbered value names that
        /// InitializeAndSetDefaultValues reads, in list order, so the newest address is saved as
        /// number 01. addAddressToRecentlyUsedList calls it on the control's thread after each
        /// change.
        /// </summary>
        private void saveRecentlyUsedList()
        {
            using RegistryKey rk = Registry.CurrentUser.CreateSubKey(m_sRegistryBase);
            // The list never holds more than ten items, so the value names run from prefix 01 to
            // prefix 10; for example, the third item is saved under the prefix followed by "03".
            for (int i = 0; i < comboBoxAddress.Items.Count; i++)
            {
                string v = string.Format("{0}{1:00}", m_pLocalizationResources.GetString("LocSelCtl_Registry_PreviousAddressPrefix"), i+1);
                rk.SetValue(v, comboBoxAddress.Items[i]);
            }
        }

        /// <summary>
        /// Runs once from the constructor: reads the registry key, the preferred language and the
        /// map URL from resources, resets the position to the defaults, restores up to ten recent
        /// addresses, sets the label text and shows a loading page in the browser.
        /// </summary>
        private void InitializeAndSetDefaultValues()
        {
            m_sRegistryBase = m_pLocalizationResources.GetString("LocSelCtl_Default_RegistryKeyBase");
            m_sPreferredLanguage = m_pLocalizationResources.GetString("LocSelCtl_Default_PreferredLanguage");
            m_sGoogleMapsUrl = m_pLocalizationResources.GetString("LocSelCtl_Default_GoogleMapsUrl");
            // The icon is not written here; GetExclamationImagePath creates the file the first
            // time an error page needs it.
            m_sExclamationImagePath = System.IO.Path.GetTempPath() + "ADLDEXC01625273.png";

            // The three values above are read before the language switch; every string read after
            // this line uses the preferred language.
            m_pLocalizationResources.SetLanguage(m_sPreferredLanguage);

            // Setting the placeholder as both the text and the last verified address makes a fresh
            // control count as verified.
            comboBoxAddress.Text = m_pLocalizationResources.GetString("LocSelCtl_Default_AngleBrackets");
            m_sLastVerifiedAddress = comboBoxAddress.Text;
            m_dLatitude = m_dDefaultLatitude;
            m_dLongitude = m_dDefaultLongitude;
            m_dTimeZone = m_dDefaultTimeZone;

            checkForDefaultAddress();

            m_sStationName = m_pLocalizationResources.GetString("LocSelCtl_Default_AngleBrackets");
            // If the resource text does not parse, TryParse leaves the year at 0.
            Int32.TryParse(m_pLocalizationResources.GetString("LocSelCtl_Default_StationYear"), out m_nStationYear);
            m_anStationYears = new int[MAX_WEATHER_STATIONS];


            LocalizedHashValue hash = new LocalizedHashValue();
            m_sHashValue = hash.getData("NotYetUsed");

            using RegistryKey rk = Registry.CurrentUser.CreateSubKey(m_sRegistryBase);

            // Reads value names prefix 01 through prefix 10; missing values come back as "" and
            // are skipped, and duplicates are dropped, so the list keeps the saved order, newest
            // first.
            for (int i = 0; i < 10; i++)
            {
                string s = string.Format("{0}{1:00}", m_pLocalizationResources.GetString("LocSelCtl_Registry_PreviousAddressPrefix"), i + 1);
                string rv = rk.GetValue(s, "").ToString();
                if (rv.Length > 0 && comboBoxAddress.Items.IndexOf(rv) < 0)
                {
                    comboBoxAddress.Items.Add(rv);
                }
            }

            labelWeatherStations.Content        = m_pLocalizationResources.GetString("LocSelCtl_Content_Label_WeatherStations");
            labelProjectAddress.Content         = m_pLocalizationResources.GetString("LocSelCtl_Content_Label_ProjectAddress");
            checkBoxDaylightSavings.Content     = m_pLocalizationResources.GetString("LocSelCtl_Content_CheckBox_DaylightSavings");
            buttonSearch.Content                = m_pLocalizationResources.GetString("LocSelCtl_Content_Button_Search");
            // Registers the time-zone image with ETimeZoneManager before any handler creates a
            // manager to calculate a time zone.
            EcotectUtilities.ETimeZoneManager.setReferenceBitmap(LocationSelectorCtrlRes.Resources.TimeZonesImage);
            m_bUserHasSubscription = false;
            m_bGoogleMapsPageLoaded = false;
            m_bLocationChanged = false;
            m_bStationChanged  = false;

            // The template carries a named placeholder that is replaced with the localized loading
            // message before the page is shown.
            string sInitialLoadShield = m_pLocalizationResources.GetString("LocSelCtl_HTML_LoadingPleaseWait");
            sInitialLoadShield = sInitialLoadShield.Replace("{LocSelCtl_Msg_LoadingGoogleMaps}", m_pLocalizationResources.GetString("LocSelCtl_Msg_LoadingGoogleMaps"));
            webBrowser.NavigateToString(sInitialLoadShield);
            // Major version 6 and above get the system window brush as background; version 5 and
            // below keep the default.
            if (System.Environment.OSVersion.Version.Major > 5)
            {
                // Only works on Vista and Windows 7.
                base.Background = System.Windows.SystemColors.WindowBrush;
                // XP looks ugly if you try to change the background, so don't.
            }
        }

        /// <summary>
        /// Ignores blank text, the user-defined-location label and the placeholder, moves an
        /// existing entry to the front instead of duplicating it, caps the list at ten and saves to
        /// the registry. Example: [A, B, C] plus B gives [B, A, C].
        /// </summary>
        private void addAddressToRecentlyUsedList(string address)
        {
            if (address.Trim().Length > 0 &&
                !address.Equals(m_pLocalizationResources.GetString("LocSelCtl_MapMsg_UserDefinedLocation")) &&
                !address.Equals(m_pLocalizationResources.GetString("LocSelCtl_Default_AngleBrackets")))
            {
                int nAlreadyInList = comboBoxAddress.Items.IndexOf(address);
                if (nAlreadyInList >= 0)
                {
                    comboBoxAddress.Items.RemoveAt(nAlreadyInList);
                }

                comboBoxAddress.Items.Insert(0, address);

                // With ten entries, inserting a new one makes eleven, and removing index 10 drops
                // the oldest.
                if (comboBoxAddress.Items.Count > 10)
                {
                    comboBoxAddress.Items.RemoveAt(10);
                }
                saveRecentlyUsedList();
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive match with the placeholder; any other text, even with
        /// different case, gets normal black styling.
        /// </summary>
        private void checkForDefaultAddress()
        {
            if (comboBoxAddress.Text.Equals(m_pLocalizationResources.GetString("LocSelCtl_Default_AngleBrackets")))
            {
                comboBoxAddress.Foreground = Brushes.Gray;
                comboBoxAddress.FontStyle = FontStyles.Italic;
            }
            else
            {
                comboBoxAddress.Foreground = Brushes.Black;
                comboBoxAddress.FontStyle = FontStyles.Normal;
            }
        }

        /// <summary>
        /// Returns an img tag pointing at the temp icon, writing the PNG only if the file is not
        /// already there. If saving fails, it returns an empty string so the error page shows no
        /// broken image.
        /// </summary>
        private string GetExclamationImagePath()
        {
            string imgHtmlFragment = "<img src=\""+m_sExclamationImagePath+"\" alt=\"" + 
                                         m_pLocalizationResources.GetString("LocSelCtl_Str_Exclamation") + "\" />";
            if (!System.IO.File.Exists(m_sExclamationImagePath))
            {
                try
                {
                    ((System.Drawing.Image)m_pLocalizationResources.GetImage("ExclamationImage")).Save(m_sExclamationImagePath, System.Drawing.Imaging.ImageFormat.Png);
                }
                catch (Exception)
                {
                    imgHtmlFragment = "";
                }
            }
            return imgHtmlFragment;
        }

        /// <summary>
        /// Runs a search for the combo box text in the page. If the page is not marked loaded, it
        /// first starts navigation; the flag only becomes true in initMapData, so the search below
        /// runs only if that has already happened.
        /// </summary>
        private void callJavascriptFunction_findAddress()
        {
            if (!m_bGoogleMapsPageLoaded)
            {
                timer_HandleTick();
            }
            // Blank text becomes the placeholder, which the branch below turns into the default
            // coordinates.
            if (comboBoxAddress.Text.Trim().Length < 1)
            {
                comboBoxAddress.Text = m_pLocalizationResources.GetString("LocSelCtl_Default_AngleBrackets");
            }
            if (m_bGoogleMapsPageLoaded)
            {
                string sAddress = comboBoxAddress.Text;

                if (sAddress.Equals(m_pLocalizationResources.GetString("LocSelCtl_Default_AngleBrackets")))
                {
                    // Formats to seven decimals, e.g. "42.4148636 -71.2580719"; under a culture
                    // with a decimal comma the output is "42,4148636 -71,2580719", and the replace
                    // restores dots. The two numbers are separated by a space, so no comma is lost
                    // as a separator.
                    sAddress = string.Format("{0:0.0000000} {1:0.0000000}", m_dDefaultLatitude, m_dDefaultLongitude);
                    sAddress = sAddress.Replace(',', '.');
                }

                try
                {
                    // Script errors are swallowed, so a failed search leaves the page and the
                    // fields unchanged.
                    webBrowser.InvokeScript("findAddress", new object[] { sAddress });
                }
                catch { }

                webBrowser.Focus();
            }
        }

        /// <summary>
        /// Passes the browser height truncated to whole units, e.g. 412.7 becomes 412, and only
        /// once the page is marked loaded.
        /// </summary>
        private void callJavascriptFunction_updateMapHeight()
        {
            if (m_bGoogleMapsPageLoaded)
            {
                try
                {
                    webBrowser.InvokeScript("updateMapHeight", new object[] { (int)(webBrowser.ActualHeight) });
                }
                catch { }
            }
        }

        // JAVASCRIPT COMMAND
        public void handleJavascript_SetNewAddress(string name)
        {
            // Each character is cut to its low byte and the bytes are decoded as UTF-8, which
            // repairs text whose UTF-8 bytes arrived as separate characters.
            byte[] bytes = name.Select(x => (byte)x).ToArray();

            string sName = System.Text.Encoding.UTF8.GetString(bytes);
            // Decoding only shortens the string when multibyte sequences were merged: the two
            // characters "Ã©" become "é". Plain ASCII decodes to the same length, so the original
            // string is kept.
            if (sName.Length >= name.Length)
            {
                sName = name;
            }
            // The page's form of the default name maps back to the placeholder, which
            // addAddressToRecentlyUsedList then refuses to store.
            if (sName.Equals(m_pLocalizationResources.GetString("LocSelCtl_Default_NoAngleBrackets")))
            {
                sName = m_pLocalizationResources.GetString("LocSelCtl_Default_AngleBrackets");
            }

            // The address from the map counts as verified and enters the history before it is
            // shown in the box.
            m_sLastVerifiedAddress = sName;
            addAddressToRecentlyUsedList(sName);
            comboBoxAddress.Text = sName;
        }

        // JAVASCRIPT COMMAND
        public void handleJavascript_SetNewLocation(double lat, double lng)
        {
            // Takes degrees from the page, recomputes the time zone from the position and writes
            // the position into the box as invariant "lat,lng" text, e.g. "42.5,-71.25", which
            // also becomes the verified address. It marks the location as changed but does not add
            // the text to the history.
            ETimeZoneManager tzManager = new ETimeZoneManager();

            m_dTimeZone = tzManager.CalculateTimeZone(lat, lng);
            comboBoxAddress.Text = lat.ToString(CultureInfo.InvariantCulture) + "," + lng.ToString(CultureInfo.InvariantCulture);
            m_sLastVerifiedAddress = comboBoxAddress.Text;
            m_dLongitude = lng;
            m_dLatitude = lat;

            m_bLocationChanged = true;
        }

        /// <summary>
        /// Loads climate data for the selected station when a subscription exists and the selection
        /// is within the first eight entries. It fetches only when the station id or year differs
        /// from the stored one; otherwise it just restores the arrow cursor.
        /// </summary>
        private void updateSelectedStationData()
        {
            if (m_bUserHasSubscription && listBoxStations.SelectedIndex >= 0 && listBoxStations.SelectedIndex < MAX_WEATHER_STATIONS)
            {
                int nChosenStationYear = m_nStationYear;
                string sStationName = m_sStationName;

                // List entries have the form "<id> (<distance> <unit>)", so the first
                // space-separated token is the station id.
                string[] splitSelectedItemText = listBoxStations.SelectedItem.ToString().Split(' ');
                nChosenStationYear = m_anStationYears[listBoxStations.SelectedIndex];
                if (splitSelectedItemText.Length > 0)
                {
                    sStationName = splitSelectedItemText[0];
                }

                // Name and year are stored and the station flag is set even when the id below
                // fails to parse, as with a message entry, and in that case no fetch runs.
                if (!m_sStationName.Equals(sStationName) || m_nStationYear != nChosenStationYear)
                {
                    m_bStationChanged = true;
                    m_sStationName = sStationName;
                    m_nStationYear = nChosenStationYear;

                    int stationID = 0;
                    Int32.TryParse(sStationName, out stationID);

                    if (stationID > 0)
                    {
                        Cursor = Cursors.Wait;

                        
                        try
                        {

                            // Copies twelve monthly values, so the returned arrays must hold at
                            // least twelve entries; any failure leaves the previous station's
                            // climate values in place.
                            Copy.ClimateData.ThorServiceV2.LoadCalcWx wx = WeatherService.GetLoadCalcWx(stationID, m_nStationYear);
                            for (int i = 0; i < MONTHS_IN_THE_YEAR; i++)
                            {
                                m_adSummerDryBulb[i] = wx.coolingDryBulb[i];
                                m_adSummerWetBulb[i] = wx.coolingWetBulb[i];
                                m_adMeanDailyRange[i] = wx.meanDailyRange[i];
                            }
                            m_dElevation = wx.elevation;
                            m_dWinterDryBulb = wx.heatingDryBulb;
                            m_dClearnessNumber = wx.clearness;
                        }
                        catch (Exception ex)
                        {
                            // The cursor is reset before the modal warning so it does not stay
                            // busy while the dialog is open.
                            Cursor = Cursors.Arrow;
                            System.Console.WriteLine("Failed to GetLoadCalcWx: " + ex.Message);
                            MessageBox.Show(m_pLocalizationResources.GetString("LocSelCtl_DlgMsg_NoConnectionToClimateServer"),
                                            m_pLocalizationResources.GetString("LocSelCtl_DlgTitle_ClimateServerError"),
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Warning);
                        }
                    }
                }

                // Runs after success, failure or no fetch at all, so the wait cursor never
                // outlives this method.
                Cursor = Cursors.Arrow;
            }
        }

        // JAVASCRIPT COMMAND - One-based numbering
        public void handleJavascript_SelectStation(int index)
        {
            // The page numbers stations from 1: index 3 selects list item 2, and 0 or anything
            // past the end is ignored.
            if (index > 0 && index <= listBoxStations.Items.Count)
            {
                // Tag -1 stops listBoxStation_SelectionChanged from sending the highlight back to
                // the page, which already knows the choice; the station data update still runs.
                listBoxStations.Tag = -1;
                listBoxStations.SelectedIndex = index - 1;
                listBoxStations.Tag = 0; // 0 on this line means positive event processing.

                listBoxStations.Focus();
            }
        }

        // JAVASCRIPT COMMAND
        public void handleJavascript_FindClosestStations(double lat, double lng)
        {
            // Stores the position and time zone, then rebuilds the station list and map markers
            // from WeatherService. nSelectedIndex starts at 0 so the first station is chosen,
            // unless the previously chosen station is returned again.
            int nSelectedIndex = 0;
            bool bFoundNullStation = false;

            ETimeZoneManager tzManager = new ETimeZoneManager();

            m_dTimeZone = tzManager.CalculateTimeZone(lat, lng);
            m_dLongitude = lng;
            m_dLatitude = lat;

            // Tag -1 keeps the selection changes made while rebuilding from triggering highlight
            // calls.
            listBoxStations.Tag = -1;
            listBoxStations.Items.Clear();
            Cursor = Cursors.Wait;

            if (m_bUserHasSubscription)
            {
                try
                {
                    int nIndex = 0;
                    foreach (Copy.ClimateData.ThorServiceV2.Station station in WeatherService.GetStations(lat, lng, MAX_WEATHER_STATIONS))
                    {
                        double dLat = station.Latitude;
                        double dLng = station.Longitude;
                        double dDistance = station.Distance;
                        string sStationId = station.Id.ToString();
                        
                        if (m_sStationName.Equals(sStationId))
                        {
                            nSelectedIndex = nIndex;
                        }
                        // Only the first eight stations get a year slot, which keeps writes inside
                        // m_anStationYears.
                        if (nIndex < MAX_WEATHER_STATIONS)
                        {
                            if (station.DataYears.Length < 1)
                            {
                                m_anStationYears[nIndex] = 0;
                            }
                            else
                            {
                                m_anStationYears[nIndex] = station.DataYears[0];
                            }
                        }

                        if (m_bImperialUnits)
                        {
                            listBoxStations.Items.Add(sStationId + " " + string.Format("({0:0.00} {1})", dDistance, m_pLocalizationResources.GetString("LocSelCtl_Format_MilesAway")));
                        }
                        else
                        {
                            // Converts miles to kilometres, e.g. 10 miles becomes "16.09" followed
                            // by the kilometre label.
                            listBoxStations.Items.Add(sStationId + " " + string.Format("({0:0.00} {1})", dDistance * 1.609344, m_pLocalizationResources.GetString("LocSelCtl_Format_KilometresAway")));
                        }

                        nIndex++;

                        // Markers and their tooltip HTML are sent only when the page is ready; the
                        // list itself is filled either way.
                        if (m_bGoogleMapsPageLoaded)
                        {
                            string sDistance;
                            string sElevation = string.Format("{0:0.0000}", station.Elevation);
                            if (m_bImperialUnits)
                            {
                                sDistance = string.Format("{0:0.00} {1}", dDistance, m_pLocalizationResources.GetString("LocSelCtl_Format_MilesAway"));
                            }
                            else
                            {
                                sDistance = string.Format("{0:0.00} {1}", dDistance * 1.609344, m_pLocalizationResources.GetString("LocSelCtl_Format_KilometresAway"));
                            }

                            // Builds the marker tooltip as an HTML table of label/value rows, with
                            // the table width taken from resources.
                            string sContent = string.Format("<table width=\"{0}\">" + 
                                "<tr><td style=\"white-space: nowrap\">{1}</td><td><strong>{2}</strong></td></tr>" +
                                "<tr><td>{3}</td><td>{4}</td></tr>" +
                                "<tr><td>{5}</td><td style=\"white-space: nowrap\">{6}</tr>" +
                                "<tr><td>{7}</td><td style=\"white-space: nowrap\">{8}</td></tr>" +
                                "<tr><td>{9}</td><td>{10}</td></tr>" +
                                "<tr><td>{11}</td><td>{12}</td></tr>" +
                                 "</table>\n", 
                                m_pLocalizationResources.GetString("LocSelCtl_Default_GoogleMapsToolTipWidth"),
                                m_pLocalizationResources.GetString("LocSelCtl_Title_WeatherStation"),
                                sStationId,
                                m_pLocalizationResources.GetString("LocSelCtl_Title_Year"),
                                (station.DataYears.Length < 1 ? 0 : station.DataYears[0]),
                                m_pLocalizationResources.GetString("LocSelCtl_MapMsg_Latitude"),
                                dLat,
                                m_pLocalizationResources.GetString("LocSelCtl_MapMsg_Longitude"),
                                dLng,
                                m_pLocalizationResources.GetString("LocSelCtl_Title_Distance"),
                                sDistance,
                                m_pLocalizationResources.GetString("LocSelCtl_Title_Elevation"),
                                sElevation);

                            try
                            {
                                webBrowser.InvokeScript("addNewStationMarker", new object[] { 
                                    dLat, 
                                    dLng, 
                                    sStationId, 
                                    sContent }
                                );
                            }
                            catch { }

                            // True only when the first station has this id; it is recomputed for
                            // each station while the page is loaded, so any later station resets
                            // it, and it is only consulted when the list holds exactly one entry.
                            if (sStationId.Equals("59387") && nIndex == 1)
                            {
                                bFoundNullStation = true;
                            }
                            else bFoundNullStation = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Entries added before the failure stay in the list; the cursor is reset
                    // before the modal warning.
                    Cursor = Cursors.Arrow;
                    System.Console.WriteLine("Failed to get stations: " + ex.Message);
                    bFoundNullStation = false;
                    MessageBox.Show(m_pLocalizationResources.GetString("LocSelCtl_DlgMsg_NoConnectionToClimateServer"),
                                    m_pLocalizationResources.GetString("LocSelCtl_DlgTitle_ClimateServerError"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                }
            }

            if (listBoxStations.Items.Count > 0)
            {
                // A single station with that id is replaced by the no-stations message, and the
                // same warning as a connection failure is shown.
                if (bFoundNullStation && listBoxStations.Items.Count == 1)
                {
                    listBoxStations.Items[0] = m_pLocalizationResources.GetString("LocSelCtl_Msg_NoStationsAvailable");

                    MessageBox.Show(m_pLocalizationResources.GetString("LocSelCtl_DlgMsg_NoConnectionToClimateServer"),
                                    m_pLocalizationResources.GetString("LocSelCtl_DlgTitle_ClimateServerError"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);

                }

                if (m_bGoogleMapsPageLoaded)
                {
                    try
                    {
                        // Highlights the chosen marker with second argument 0, while
                        // listBoxStation_SelectionChanged passes 1 for user clicks.
                        webBrowser.InvokeScript("highlightStation", new object[] { (nSelectedIndex + 1), 0 });
                    }
                    catch { }
                }
                // Setting the index raises SelectionChanged, which loads climate data for the
                // chosen station; Tag is still -1, so the handler sends no highlight.
                listBoxStations.SelectedIndex = nSelectedIndex;
            }
            else
            {
                // Reached without a subscription or when no stations came back, so the list always
                // shows at least one line.
                listBoxStations.Items.Add(m_pLocalizationResources.GetString("LocSelCtl_Msg_NoStationsAvailable"));
            }

            Cursor = Cursors.Arrow;
            // Restores normal event handling so later user clicks highlight markers again.
            listBoxStations.Tag = 0;
        }

        /// <summary>
        /// Appends the given text and selects it without a highlight call;
        /// updateSelectedStationData reads its id from the first token and its year from
        /// m_anStationYears at that index, and only if the index is below 8.
        /// </summary>
        public void AddStation(string id)
        {
            listBoxStations.Tag = -1;
            int index = listBoxStations.Items.Add(id);
            listBoxStations.SelectedIndex = index;
            listBoxStations.Tag = 0;
            listBoxStations.Focus();
        }

        public bool hasLocationChanged()
        {
            return m_bLocationChanged;
        }

        public string getPlaceName()
        {
            return comboBoxAddress.Text;
        }

        /// <summary>
        /// Converts degrees to radians, e.g. the default 42.4148635864258 degrees becomes about
        /// 0.7403.
        /// </summary>
        public double getLatitude()
        {
            return m_dLatitude * (Math.PI / 180.0);
        }

        public double getLongitude()
        {
            return (m_dLongitude * (Math.PI / 180.0));
        }

        public double getTimeZone()
        {
            return m_dTimeZone;
        }

        public bool getUseDST()
        {
            return (bool)(checkBoxDaylightSavings.IsChecked);
        }

        /// <summary>
        /// Compares ignoring case under the current culture, so "boston" matches a verified
        /// "Boston".
        /// </summary>
        public bool isPlaceNameVerified()
        {
            return m_sLastVerifiedAddress.Equals(comboBoxAddress.Text, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Takes radians, converts them to degrees for ETimeZoneManager and returns the offset in
        /// hours.
        /// </summary>
        public double calculateTimeZone(double dLatitude, double dLongitude)
        {
            ETimeZoneManager tzManager = new ETimeZoneManager();
            double deg_lat = dLatitude * (180.0 / Math.PI);
            double deg_lon = dLongitude * (180.0 / Math.PI);

            return tzManager.CalculateTimeZone(deg_lat, deg_lon);
        }

        public bool hasStationChanged()
        {
            return m_bStationChanged;
        }

        /// <summary>
        /// After a change, returns the name with the four-digit year appended, e.g. "12345_2010",
        /// and year 0 gives "12345_0000"; otherwise it returns the bare name.
        /// </summary>
        public string getWeatherStationName()
        {
            string val = m_sStationName;
            if (hasStationChanged())
            {
                val = m_sStationName + string.Format("_{0:0000}", m_nStationYear);
            }
            return val;
        }

        public int geWeatherStationYear()
        {
            return m_nStationYear;
        }

        public double getElevation()
        {
            return m_dElevation;
        }

        /// <summary>
        /// Months are zero-based; an index outside 0 to 11 returns 0 instead of throwing.
        /// </summary>
        public double getSummerDryBulbTemperature(int nMonth)
        {
            if (nMonth < 0 || nMonth >= MONTHS_IN_THE_YEAR)
            {
                return 0;
            }
            return m_adSummerDryBulb[nMonth];
        }

        public double getSummerWetBulbTemperature(int nMonth)
        {
            if (nMonth < 0 || nMonth >= MONTHS_IN_THE_YEAR)
            {
                return 0;
            }
            return m_adSummerWetBulb[nMonth];
        }

        public double getMeanDailyTemperature(int nMonth)
        {
            if (nMonth < 0 || nMonth >= MONTHS_IN_THE_YEAR)
            {
                return 0;
            }
            return m_adMeanDailyRange[nMonth];
        }

        public double getWinterDryBulbTemperature()
        {
            return m_dWinterDryBulb;
        }

        public double getClearnessNumber()
        {
            return m_dClearnessNumber;
        }


        /// <summary>
        /// Replaces the value computed during initialization.
        /// </summary>
        public void setConsumerSecret(string consumerSecret)
        {
            m_sHashValue = consumerSecret;
        }

        public void setProductSerial(string product, string serial)
        {
            setProductAndSubscription(product, serial, m_bUserHasSubscription);
        }

        /// <summary>
        /// Showing the panel widens it to 205 when it is narrower than 200 and moves the browser
        /// down to 31; hiding it collapses the panel to zero width.
        /// </summary>
        public void setProductAndSubscription(string product, string serial, bool hasSubscription)
        {
            m_sProductKey = product;
            m_bUserHasSubscription = hasSubscription;
            m_sSerialNo = serial;
            if (m_bUserHasSubscription)
            {
                if (panelStations.Width < 200)
                {
                    panelStations.Width = 205;
                }
                webBrowser.Margin = new Thickness(0,31,0,1);
                panelStations.Visibility = Visibility.Visible;
            }
            else
            {
                panelStations.Width = 0;
                webBrowser.Margin = new Thickness(0,5,0,1);
                panelStations.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Accepts radians and converts them to degrees. An empty name or "&lt;Default&gt;" becomes
        /// the placeholder, the given name becomes the verified address, and the location-changed
        /// flag is cleared. Example: 0.7403 radians is stored as about 42.41 degrees.
        /// </summary>
        public void setLocationData(string sName, double dLatitude, double dLongitude, double dTimeZone, double dElevation, bool bUseDST)
        {
            if (sName == "" || sName == "<Default>")
            {
                comboBoxAddress.Text = m_pLocalizationResources.GetString("LocSelCtl_Default_AngleBrackets");
            }
            else
            {
                comboBoxAddress.Text = sName;
            }
            m_dLatitude = dLatitude * (180.0d / Math.PI);
            m_dLongitude = dLongitude * (180.0d / Math.PI);
            m_dTimeZone = dTimeZone;
            m_dElevation = dElevation;
            checkBoxDaylightSavings.IsChecked = bUseDST;
            m_sLastVerifiedAddress = comboBoxAddress.Text;

            m_bLocationChanged = false;
            checkForDefaultAddress();
        }

        public void setWeatherStationName(string sStationName)
        {
            // Splits "name_year" on underscores; "12345_2010" stores name 12345 and year 2010 with
            // the station flag cleared.
            string[] splitStationName = sStationName.Split('_');

            m_bStationChanged = true;
            m_sStationName = sStationName;
            m_nStationYear = 0;

            // A year of 1 or less, or one that fails to parse, keeps the whole string as the name
            // with year 0 and the station flag set. Text with no underscore also sets the
            // location-changed flag.
            if (splitStationName.Length > 1 && splitStationName[0].Length > 0 && splitStationName[1].Length > 0)
            {
                int nStationYear = 0;
                Int32.TryParse(splitStationName[1], out nStationYear);
                if (nStationYear > 1)
                {
                    m_bStationChanged = false;
                    m_sStationName = splitStationName[0];
                    m_nStationYear = nStationYear;
                }
            }
            else m_bLocationChanged = true;
        }

        /// <summary>
        /// Month indices outside 0 to 11 are ignored.
        /// </summary>
        public void setSummerMonthValues(int nMonth, double dDryBulb, double dWetBulb, double dRange)
        {
            if (nMonth >= 0 && nMonth < MONTHS_IN_THE_YEAR)
            {
                m_adSummerDryBulb[nMonth] = dDryBulb;
                m_adSummerWetBulb[nMonth] = dWetBulb;
                m_adMeanDailyRange[nMonth] = dRange;
            }
        }

        public void setWinterValues(double dDryBulb, double dClearness)
        {
            m_dWinterDryBulb = dDryBulb;
            m_dClearnessNumber = dClearness;
        }

        /// <summary>
        /// Affects only station lists built afterwards; entries already in the list keep their
        /// units.
        /// </summary>
        public void imperialUnits(bool imperial)
        {
            m_bImperialUnits = imperial;
        }

        public void Search()
        {
            callJavascriptFunction_findAddress();
        }

        /// <summary>
        /// Defers the page load by half a second and resets the interval before each start.
        /// </summary>
        public void loadMap()
        {
            m_LoadMapTimer.Interval = TimeSpan.FromSeconds(0.5);
            m_LoadMapTimer.Start();
            
        }

        public bool isMapLoaded()
        {
            return m_bGoogleMapsPageLoaded;
        }

       
        /// <summary>
        /// Stops whichever timers are still running, so no tick fires after the host is done with
        /// the control.
        /// </summary>
        public void cancelTimers()
        {
            if (m_DelayedRedrawTimer != null && m_DelayedRedrawTimer.IsEnabled) m_DelayedRedrawTimer.Stop();
            if (m_LoadMapTimer != null && m_LoadMapTimer.IsEnabled) m_LoadMapTimer.Stop();
        }

        /// <summary>
        /// Clamps both factors to the range 0.1 to 10, e.g. 0.05 becomes 0.1 and 12 becomes 10,
        /// before applying a layout scale.
        /// </summary>
        public void scaleInterface(double byX, double byY)
        {
            if (byX < 0.1) byX = 0.1d;
            if (byY < 0.1) byY = 0.1d;

            if (byX > 10) byX = 10;
            if (byY > 10) byY = 10;

            this.LayoutTransform = new ScaleTransform(byX, byY);
        }

        /// <summary>
        /// Each resize starts the half-second timer; redrawTimer_Tick invalidates the controls and
        /// stops it.
        /// </summary>
        public void delayedRedraw()
        {
            m_DelayedRedrawTimer.Interval = TimeSpan.FromSeconds(0.5);
            m_DelayedRedrawTimer.Start();
        }

        /// <summary>
        /// Without an internet connection it shows a local error page and returns. Otherwise it
        /// builds the map URL from the current name and degree coordinates, attaches the scripting
        /// bridge and navigates.
        /// </summary>
        public void timer_HandleTick()
        {
            if (!EInternetUtils.IsConnectedToInternet())
            {
                string proxyHTML = m_pLocalizationResources.GetString("LocSelCtl_HTML_NotConnected");
                proxyHTML = proxyHTML.Replace("{LocSelCtl_Msg_ServiceDisrupted}", m_pLocalizationResources.GetString("LocSelCtl_Msg_ServiceDisrupted"));
                proxyHTML = proxyHTML.Replace("{LocSelCtl_Msg_CheckConnection}", m_pLocalizationResources.GetString("LocSelCtl_Msg_CheckConnection"));
                proxyHTML = proxyHTML.Replace("{ExclamationImage}", GetExclamationImagePath());
                webBrowser.NavigateToString(proxyHTML);
                return;
            }

            // Load web page
            string uriString = m_sGoogleMapsUrl;
            // An empty box or the placeholder is sent as the page's form of the default name.
            string plname = comboBoxAddress.Text;
            if (plname.Equals("") || plname.Equals(m_pLocalizationResources.GetString("LocSelCtl_Default_AngleBrackets")))
            {
                plname = m_pLocalizationResources.GetString("LocSelCtl_Default_NoAngleBrackets");
            }
            // The name is escaped; coordinates are appended in degrees with a dot as the decimal
            // mark, whatever the current culture.
            uriString = uriString + "?name=" + Uri.EscapeDataString(plname) + "&lat=" + m_dLatitude.ToString(CultureInfo.InvariantCulture) + "&lng=" + m_dLongitude.ToString(CultureInfo.InvariantCulture);

            // Specify the class that can be used in JavaScript
            scriptableClass = new ScriptableClass(this); // Allows javascript to access the DLL
            // The scripting object is set before navigation so it is in place when the new page
            // runs its script.
            webBrowser.ObjectForScripting = scriptableClass;

            // A relative map URL from resources is still accepted, because the Uri is built with
            // UriKind.RelativeOrAbsolute.
            Uri uri = new Uri(uriString, UriKind.RelativeOrAbsolute);
            webBrowser.Navigate(uri);

        }

        // UI COMMAND
        private void comboBoxAddress_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter starts the same search as the button; marking it handled stops the combo box
            // from processing the key further.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                callJavascriptFunction_findAddress();
                e.Handled = true;
            }
        }

        // UI COMMAND
        private void comboBoxAddress_TextChanged(object sender, EventArgs e)
        {
            checkForDefaultAddress();
        }

        // UI COMMAND
        private void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            callJavascriptFunction_findAddress();
        }

        /// <summary>
        /// Every navigation, including to the local error pages, clears the loaded flag, so each
        /// new map page must call initMapData again before script calls resume.
        /// </summary>
        private void webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            m_bGoogleMapsPageLoaded = false;
        }
        /// <summary>
        /// Returns false when the page script fails; initMapData ignores the result, so one missing
        /// translation does not stop the rest.
        /// </summary>
        private bool sendTranslateStringCommand(int index, string value)
        {
            try
            {
                webBrowser.InvokeScript("translateString", new object[] { index, value });
            }
            catch { return false; }
            return true;
        }
        /// <summary>
        /// Marks the page as loaded and sends it the localized message strings, each keyed by the
        /// index it is passed with.
        /// </summary>
        public void initMapData()
        {
            m_bGoogleMapsPageLoaded = true;
            webBrowser.Focus();

            sendTranslateStringCommand(0, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_ProjectAddress"));
            sendTranslateStringCommand(1, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_Latitude"));
            sendTranslateStringCommand(2, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_Longitude"));
            sendTranslateStringCommand(3, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_UserDefinedLocation"));
            sendTranslateStringCommand(4, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_MoveToExactCoords"));
            sendTranslateStringCommand(5, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_SelectStation"));
            sendTranslateStringCommand(6, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_GoogleErrorCode"));
            sendTranslateStringCommand(7, m_pLocalizationResources.GetString("LocSelCtl_Str_CouldNotFind"));
            sendTranslateStringCommand(8, m_pLocalizationResources.GetString("LocSelCtl_Str_DidYouMean"));
            sendTranslateStringCommand(9, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_ClickAndDrag"));

            sendTranslateStringCommand(200, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_GEO_SUCCESS"));
            sendTranslateStringCommand(601, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_GEO_MISSING_ADDRESS"));
            sendTranslateStringCommand(602, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_GEO_UNKNOWN_ADDRESS"));
            sendTranslateStringCommand(603, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_GEO_UNAVAILABLE_ADDRESS"));
            sendTranslateStringCommand(610, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_GEO_BAD_KEY"));
            sendTranslateStringCommand(620, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_GEO_TOO_MANY_QUERIES"));
            sendTranslateStringCommand(500, m_pLocalizationResources.GetString("LocSelCtl_MapMsg_GEO_SERVER_ERROR"));
        }

        /// <summary>
        /// If a page finishes loading while the loaded flag is still false, it is replaced with an
        /// error page. For the map URL, that means initMapData was not called before loading
        /// completed; a page ending in location_error.html gets the bad-connection template
        /// instead.
        /// </summary>
        private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (!m_bGoogleMapsPageLoaded && webBrowser.Source != null)
            {
                if (webBrowser.Source.AbsoluteUri.StartsWith(m_sGoogleMapsUrl))
                {
                    string proxyHTML = m_pLocalizationResources.GetString("LocSelCtl_HTML_NotConnected");
                    proxyHTML = proxyHTML.Replace("{LocSelCtl_Msg_ServiceDisrupted}", m_pLocalizationResources.GetString("LocSelCtl_DlgMsg_NoConnectionToMappingService"));
                    proxyHTML = proxyHTML.Replace("{LocSelCtl_Msg_CheckConnection}", m_pLocalizationResources.GetString("LocSelCtl_Msg_CheckAccessSettings"));
                    proxyHTML = proxyHTML.Replace("{ExclamationImage}", GetExclamationImagePath());
                    webBrowser.NavigateToString(proxyHTML);
                }

                else if (webBrowser.Source.AbsoluteUri.EndsWith("location_error.html"))
                {
                    // Fills the bad-connection template with the map URL and the icon tag before
                    // showing it.
                    string proxyHTML = m_pLocalizationResources.GetString("LocSelCtl_HTML_BadAPIConnection");
                    proxyHTML = proxyHTML.Replace("{LocSelCtl_Default_GoogleMapsUrl}", m_sGoogleMapsUrl);
                    proxyHTML = proxyHTML.Replace("{ExclamationImage}", GetExclamationImagePath());
                    webBrowser.NavigateToString(proxyHTML);
                }

            }
        }

        // If the user has clicked to a new station, highlight the marker in the map.
        private void listBoxStation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Highlights the marker only when the page is ready and Tag is not -1; the cast
            // assumes Tag always holds an int, which the code sets as -1 or 0.
            if (m_bGoogleMapsPageLoaded && (int)(listBoxStations.Tag) >= 0)
            {
                try
                {
                    webBrowser.InvokeScript("highlightStation", new object[] { listBoxStations.SelectedIndex + 1, 1 });
                }
                catch { }
            }

            // Runs whether or not the highlight was sent, so even programmatic selections load
            // climate data.
            updateSelectedStationData();
        }

        /// <summary>
        /// Sends the new height to the page at once and schedules a repaint of the surrounding
        /// controls.
        /// </summary>
        private void webBrowser_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            callJavascriptFunction_updateMapHeight();
            delayedRedraw();
        }

        // The timer event that dispatches the request to load the Google Maps page
        private void loadMapTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once per loadMap call.
            m_LoadMapTimer.Stop();
            timer_HandleTick();
        }
        private void redrawTimer_Tick(object sender, EventArgs e)
        {
            // Stops the timer so the repaint happens once, half a second after the last resize
            // that started it.
            m_DelayedRedrawTimer.Stop();
            comboBoxAddress.InvalidateVisual();
            labelWeatherStations.InvalidateVisual();
            labelProjectAddress.InvalidateVisual();
            checkBoxDaylightSavings.InvalidateVisual();
            buttonSearch.InvalidateVisual();
            InvalidateVisual();
        }

        public bool ShowDaylightSavingTimeOption
        {
            get { return (bool)GetValue(ShowDaylightSavingTimeOptionProperty); }
            set { SetValue(ShowDaylightSavingTimeOptionProperty, value); }
        }

        private void contextMenuBrowser_Click(object sender, RoutedEventArgs e)
        {
        }

        private void webBrowser_Navigating(object sender, EventArgs e)
        {
            //Get the underlying ActiveX control and set its silent property to true	
            dynamic activeXwebBrowser = webBrowser.GetType().InvokeMember("ActiveXInstance",
                                                   BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null,
                                                   webBrowser, new object[] { });
            // Runs on every navigation through late binding, so a missing ActiveX member would
            // fail at run time and not at compile time; Silent suppresses the browser's own dialog
            // boxes.
            activeXwebBrowser.Silent = true;
        }
    }
}
