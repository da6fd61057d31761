/*
 * Turns enum values into EnumView items carrying a numeric Id, the boxed value and a localized
 * caption from LocalizedEnumConverter, and caches single captions in a static dictionary.
 */
using System;
using System.Collections.Generic;
using ALVITIA.Common.Caption;

namespace ALVITIA.Common
{
    /// <summary>
    /// Класс, предназначенный для представления перечислений
    /// </summary>
    public class EnumView
    {
        public int Id { get; private set; }

        public object Value { get; private set; }

        public string Caption { get; private set; }

        /// <summary>
        /// Создание словаря представлений всех возможных значений перечисления
        /// </summary>
        /// <param name="typeOfEnum">Тип перечисления</param>
        /// <returns></returns>
        public static List<EnumView> Create(Type typeOfEnum)
        {
            var converter = new LocalizedEnumConverter(typeOfEnum);
            var list = new List<EnumView>();

            foreach (var value in Enum.GetValues(typeOfEnum))
            {
                var view = new EnumView();
                // Convert.ToInt32 throws OverflowException for values of a long-based or
                // uint-based enum that fall outside the Int32 range.
                view.Id = Convert.ToInt32(value);
                view.Value = value;
                view.Caption = converter.ConvertToString(value);
                list.Add(view);
            }
            return list;
        }

        public static List<EnumView> Create<T>()
        {
            return Create(typeof (T));
        }

        /// <summary>
        /// Keyed by the boxed enum value, whose equality compares both type and number, so equal
        /// numbers of different enum types get separate entries.
        /// </summary>
        private static Dictionary<object, string> _captions = new Dictionary<object, string>();

        public static string GetCaption(object enumValue)
        {
            var converter = new LocalizedEnumConverter(enumValue.GetType());
            // The first caption computed for a value is stored, and later calls return it without
            // converting again.
            if (_captions.ContainsKey(enumValue))
            {
                return _captions[enumValue];
            }

            var value = converter.ConvertToString(enumValue);
            _captions.Add(enumValue, value);

            return value;
        }
    }
}
