using DevExpress.Xpf.Grid;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DorroZo.Core.Converters
{
    /// <summary>
    /// Converter to change the color for Endpoint Issues column
    /// </summary>
    public class EndpointIssueColorMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns the right colour depending on data
        /// </summary>
        /// <param name="values">Collection of Bool and strings</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Brush for the color</returns>
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The binding order is fixed: [0] bool or unset, [1] SelectionState, [2] column field
            // name.
            var has = values[0];

            // This unboxes before the unset check below, so values[1] must always be a
            // SelectionState.
            var controlSelectionType = (SelectionState)values[1];

            // An unresolved or null flag gets the neutral grey (185,185,185), whatever the
            // selection state.
            if (has == null || has == DependencyProperty.UnsetValue)
            {
                return new SolidColorBrush(new Color { A = 255, R = 185, G = 185, B = 185 });
            }

            // Past the check, values[0] must be a boxed bool, or unboxing throws.
            var boolHas = (bool)values[0];

            var columnFieldName = (string)values[2];

            SolidColorBrush backgroundFill;

            //If the selection is Focused or Selected then display in white text (other views have white background so it's easier to read)
            if (controlSelectionType == SelectionState.Focused || controlSelectionType == SelectionState.Selected)
            {
                // Focused or selected rows take white before the flag or theme is considered.
                backgroundFill = new SolidColorBrush(Colors.White);
            }
            else if (boolHas) //Column is populate (has Malwares or AttentionRequired)
            {
                // The theme flag is read on every call, so colours follow the stored theme at the
                // time of conversion.
                if (Global.Instance.AutomateThemeStored) //SupportCenter Dark/LiteBlue
                {
                    // The match is exact and case-sensitive; any other name, including null, gets
                    // the malware colours.
                    if (columnFieldName == "AttentionRequiredGridColumn")
                    {
                        //Open-Closed
                        backgroundFill = new SolidColorBrush(new Color { A = 255, R = 211, G = 49, B = 58 });
                    }
                    else
                    {
                        //Malwares Count
                        backgroundFill = new SolidColorBrush(new Color { A = 255, R = 255, G = 152, B = 5 });
                    }
                }
                else //Standard
                {
                    if (columnFieldName == "AttentionRequiredGridColumn")
                    {
                        //Open-Closed
                        backgroundFill = new SolidColorBrush(new Color { A = 255, R = 240, G = 0, B = 0 });
                    }
                    else
                    {
                        //Malwares Count
                        backgroundFill = new SolidColorBrush(new Color { A = 255, R = 255, G = 184, B = 82 });
                    }
                }
            }
            else //Column is not populate (doesn't have Malware or AttentionRequired)
            {
                if (Global.Instance.AutomateThemeStored) //SupportCenter Dark/LiteBlue
                {
                    // An empty cell takes the theme's base colour: black for the stored theme,
                    // white for the standard one.
                    backgroundFill = new SolidColorBrush(Colors.Black);
                }
                else //Standard
                {
                    backgroundFill = new SolidColorBrush(Colors.White);
                }
            }

            // A new brush is created on every call; none is shared or frozen.
            return backgroundFill;
        }

        //We don't need ConvertBack as we will never convert back to the data
        /// <summary>
        /// Exception out when used, not every IMultiValueConverter requires a ConvertBack method
        /// </summary>
        /// <param name="value">Value to convert from</param>
        /// <param name="targetTypes">Target types to convert to</param>
        /// <param name="parameter">Parameter to pass</param>
        /// <param name="culture">Culture for conversion</param>
        /// <returns>Not Implemented Exception if used</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            // Bindings using this converter must stay one-way, since any write-back throws.
            throw new NotImplementedException();
        }
    }
}
