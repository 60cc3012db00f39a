// STAND-IN: the real EcotectUtilities library can't be had here. This is a small replacement with
// only the members that LocationControl calls.
using System;
using System.Drawing;

namespace EcotectUtilities
{
    /// <summary>
    /// Finds a place's time zone on a reference bitmap: a world map in plate carree (x from
    /// longitude -180..180, y from latitude 90..-90) whose pixels hold their zone's offset from
    /// UTC in the red channel, as 128 plus the offset in quarter hours.
    /// </summary>
    public class ETimeZoneManager
    {
        private static Bitmap s_referenceBitmap;

        public static void setReferenceBitmap(Bitmap bitmap)
        {
            s_referenceBitmap = bitmap;
        }

        /// <summary>
        /// Takes degrees and gives the offset from UTC in hours.
        /// </summary>
        public double CalculateTimeZone(double latitude, double longitude)
        {
            int x = (int)((longitude + 180.0) / 360.0 * s_referenceBitmap.Width);
            int y = (int)((90.0 - latitude) / 180.0 * s_referenceBitmap.Height);
            Color pixel = s_referenceBitmap.GetPixel(Math.Max(0, Math.Min(x, s_referenceBitmap.Width - 1)),
                                                     Math.Max(0, Math.Min(y, s_referenceBitmap.Height - 1)));
            return (pixel.R - 128) / 4.0;
        }
    }
}
