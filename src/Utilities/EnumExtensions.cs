/*
 * Supplies enum values for XAML binding. One helper pairs each value with its DescriptionAttribute
 * text, and a markup extension returns the raw values of a type named in markup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.ComponentModel;

namespace ALTALIX.Diver.GateSConfigurator.Utilities
{
    public static class EnumExtensions
    {
        public static object[] GetValuesAndDescriptions(Type enumType)
        {
            // Every enum member must carry a DescriptionAttribute, because First throws when it
            // finds none. Each item is an anonymous object with Value and Description.
            return Enum.GetValues(enumType).Cast<object>()
                .Select(value => new
                {
                    Value = value,
                    Description = value.GetType()
                        .GetMember(value.ToString())[0]
                        .GetCustomAttributes(true)
                        .OfType<DescriptionAttribute>()
                        .First()
                        .Description
                })
                .ToArray();
        }
    }

    [MarkupExtensionReturnType(typeof(object[]))]
    public class EnumValueExtention  : MarkupExtension
    {
        public EnumValueExtention() { }
        
        public EnumValueExtention(Type enumType)
        {
            EnumType = enumType;
        }

        [ConstructorArgument("enumType")]
        public Type EnumType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // EnumType must be set through the constructor argument or the property before markup
            // asks for a value.
            if (EnumType == null)
                throw new ArgumentException("The enum type is not set");

            // Returns the plain enum values, not the description pairs built by
            // GetValuesAndDescriptions.
            return Enum.GetValues(EnumType);
        }
    }
}
