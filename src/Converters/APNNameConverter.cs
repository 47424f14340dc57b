/*
 * Turns an apn object into a display label for WPF bindings. It uses the first name entry if there
 * is one, otherwise a title-cased mix of the first plan type and first usage type, and falls back
 * to "Unknown".
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ALTALIX.Diver.GateSConfigurator.Converters
{
    public class APNNameConverter: IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            apn apn = value as apn;
            if (apn != null)
            {
                if (apn.name != null && apn.name.Length > 0)
                {
                    return apn.name[0].Value;
                }
                else
                {
                    string resultname = String.Empty;
                    if (apn.plan != null && apn.plan.Length > 0)
                    {
                        // Only the first plan and the first usage count. For example, types whose
                        // ToString gives "data" and "mms" yield "Data, Mms".
                        resultname += CultureInfo.CurrentCulture.TextInfo.ToTitleCase(apn.plan[0].type.ToString());
                    }
                    if (apn.usage != null && apn.usage.Length > 0)
                    {
                        if (!String.IsNullOrEmpty(resultname))
                            resultname += ", ";
                        resultname += CultureInfo.CurrentCulture.TextInfo.ToTitleCase(apn.usage[0].type.ToString());
                    }
                    if (String.IsNullOrEmpty(resultname))
                        resultname = "Unknown";
                    return resultname;
                }
            }
            // Values that are not an apn, including null, pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way, so binding the label back to an apn throws.
            throw new NotSupportedException();
        }
    }
}
