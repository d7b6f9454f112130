/*
 * Picks a text brush for a DevExpress grid cell from two bound values: an enabled flag in
 * values[0] and the row's SelectionState in values[1]. Selection overrides everything else.
 * Otherwise the enabled flag and the global AutomateThemeStored flag together choose one of four
 * opaque colors.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Grid;

namespace DorroZo.Core.Converters
{
    public class DeactivatedMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object enabledValue = values[0];
            SelectionState selectedState = (SelectionState)values[1];

            // An unset or null enabled flag yields an empty string rather than a brush, so the
            // bound property must accept a non-brush result.
            if (enabledValue == null || enabledValue == DependencyProperty.UnsetValue)
            {
                return "";
            }

            bool isEnabled = (bool)enabledValue;

            SolidColorBrush returnedColor = null;

            // Selected and focused rows get white whatever the enabled flag says.
            if (selectedState == SelectionState.Selected || selectedState == SelectionState.Focused)
            {
                //Selected color
                returnedColor = new SolidColorBrush(Colors.White);
            }
            else
            {
                if (isEnabled)
                {
                    // Enabled rows get one fixed color per theme state.
                    if (Global.Instance.AutomateThemeStored)
                    {
                        returnedColor = new SolidColorBrush(new Color() { A = 255, R = 0, G = 119, B = 255 });
                    }
                    else
                    {
                        returnedColor = new SolidColorBrush(new Color() { A = 255, R = 136, G = 213, B = 224 });
                    }
                }
                else
                {
                    // Disabled rows get black when the theme flag is set and white when it is not.
                    if (Global.Instance.AutomateThemeStored)
                    {
                        returnedColor = new SolidColorBrush(Colors.Black);
                    }
                    else
                    {
                        returnedColor = new SolidColorBrush(Colors.White);
                    }
                }
            }
            
            return returnedColor;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
