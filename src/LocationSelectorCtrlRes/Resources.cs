using System.Drawing;

namespace LocationSelectorCtrlRes
{
    /// <summary>
    /// The images, embedded from Images/NAME.png.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// The world's time zones in plate carree, each pixel coloured with its zone's offset from
        /// UTC as ETimeZoneManager reads it.
        /// </summary>
        public static Bitmap TimeZonesImage
        {
            get { return GetImage("TimeZonesImage"); }
        }

        internal static Bitmap GetImage(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("LocationSelectorCtrlRes.Images." + name + ".png"));
        }
    }
}
