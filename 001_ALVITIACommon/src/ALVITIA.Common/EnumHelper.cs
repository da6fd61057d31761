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
            var c = new LocalizedEnumConverter(typeOfEnum);
            var list = new List<EnumView>();

            foreach (var value in Enum.GetValues(typeOfEnum))
            {
                var v = new EnumView();
                v.Id = Convert.ToInt32(value);
                v.Value = value;
                v.Caption = c.ConvertToString(value);
                list.Add(v);
            }
            return list;
        }

        public static List<EnumView> Create<T>()
        {
            return Create(typeof (T));
        }

        private static Dictionary<object, string> _captions = new Dictionary<object, string>();

        public static string GetCaption(object enumValue)
        {
            var c = new LocalizedEnumConverter(enumValue.GetType());
            if (_captions.ContainsKey(enumValue))
            {
                return _captions[enumValue];
            }

            var value = c.ConvertToString(enumValue);
            _captions.Add(enumValue, value);

            return value;
        }
    }
}
