using System;

namespace ALVITIA.Common.Caption
{
    /// <summary>
    /// Подпись значения перечисления для показа пользователю
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CaptionAttribute : Attribute
    {
        public CaptionAttribute(string inCaption)
        {
            Caption = inCaption;
        }

        public string Caption { get; private set; }
    }
}
