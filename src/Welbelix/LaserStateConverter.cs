/*
 * WPF value converter that turns an int laser state into display text and turns that text back
 * into an int.
 */
using System;
using System.Windows.Data;

namespace TalnoTec.Welbelix
{
    public class LaserStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int state)
            {
                // 0 is Idle and 1 is Running. 2 and every other int, such as -1, show Not
                // Initialized, while any non-int value, including null, gives Unknown.
                switch (state)
                {
                    case 0: return "Idle";
                    case 1: return "Running";
                    case 2:
                    default: return "Not Initialized";
                }
            }

            return "Unknown";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string stateText)
            {
                switch (stateText)
                {
                    case "Idle": return 0;
                    case "Running": return 1;
                    case "Not Initialized": return 2;
                }
            }
            // Unmatched text or a non-string value gives -1; a -1 that was displayed as Not
            // Initialized therefore converts back as 2.
            return -1;
        }
    }
}
