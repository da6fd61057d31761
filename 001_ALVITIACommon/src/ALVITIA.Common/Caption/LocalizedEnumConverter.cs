/*
 * Converts enum values to display strings, using a value's CaptionAttribute text when its field
 * carries one and otherwise whatever the base EnumConverter produces.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ALVITIA.Common.Caption
{
    /// <summary>
    /// Конвертер перечисления: строка значения - его <see cref="CaptionAttribute"/>, а без подписи - имя значения
    /// </summary>
    public class LocalizedEnumConverter : EnumConverter
    {
        public LocalizedEnumConverter(Type inType)
            : base(inType)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null)
            {
                // Enum.GetName returns null for a value that matches no named member, such as an
                // unnamed flag combination, so the lookup stops and falls through to the base
                // conversion.
                var name = Enum.GetName(EnumType, value);
                var field = name == null ? null : EnumType.GetField(name);
                var caption = field == null ? null : (CaptionAttribute)Attribute.GetCustomAttribute(field, typeof(CaptionAttribute));
                if (caption != null)
                {
                    return caption.Caption;
                }
            }
            // Reached for non-string targets, null values and fields without a caption.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
