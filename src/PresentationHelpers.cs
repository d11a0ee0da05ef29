using System;
using System.Windows;

namespace SafeCP
{
    internal static class PresentationHelpers
    {
        private static readonly string[] ByteUnits = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>
        /// For example, 1536 gives "1.5 KB" in 1024-based units, and "1.5 KB" comes from 1500 in
        /// 1000-based ones.
        /// </summary>
        public static string GetByteSizeText(this long length, bool decimalUnits)
        {
            double unit = decimalUnits ? 1000 : 1024;
            double value = length;
            int index = 0;
            while (Math.Abs(value) >= unit)
            {
                value /= unit;
                ++index;
            }
            return string.Format("{0:0.#} {1}", value, ByteUnits[index]);
        }

        /// <summary>
        /// Hours, minutes and seconds, for example "26:03:09".
        /// </summary>
        public static string TimeSpanToString(TimeSpan span)
        {
            return string.Format("{0}:{1:00}:{2:00}", (long)span.TotalHours, span.Minutes, span.Seconds);
        }

        public static MessageBoxResult ShowMessageBox(Window owner, string text, string caption, MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return MessageBox.Show(owner, text, caption, buttons, image, defaultResult);
        }
    }
}
