/*
 * Turns a ListViewItem into the text of its one-based position in its owning ListView, so the
 * first row shows "1" and the third shows "3". Converting back is not supported and returns null.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace POPs_UpdateMiddleEast.Coverters
{
    public class IndexConverter : IValueConverter
    {
        public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
        {
            var item = (ListViewItem)value;
            return ((ItemsControl.ItemsControlFromItemContainer(item) as ListView).ItemContainerGenerator.IndexFromContainer(item) + 1).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
