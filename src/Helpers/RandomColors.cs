/*
 * Returns a randomly chosen color from a fixed palette of eleven hex codes each time RandomColor
 * is read.
 */
using System;
using Xamarin.Forms;

namespace ZalriTix.Helpers
{
    public static class RandomColors
    {
        static readonly Random random; 
        static readonly string[] colors;

        static RandomColors()
        {
            random = new Random();
            // Splitting on commas and spaces with empty entries removed tolerates spaces in the
            // list.
            colors = "#8acfff,#f598d6,#f3d240,#add85f,#78d9d9,#ff6f6f,#47cf74,#c48aff,#58b1fc,#9898ff,#c3b5a8"
                .Split(new[] { ",", " " }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// With eleven entries, Next(11) yields indices 0 to 10, so every read is in range.
        /// Consecutive reads can return the same color.
        /// </summary>
        public static Color RandomColor => Color.FromHex(colors[random.Next(colors.Length)]);
    }
}
