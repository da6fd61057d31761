/*
 * Kinds of control events, each with a Russian caption: pass start, pass end, pass cancelled,
 * access allowed and access denied.
 */
using ALVITIA.Common.Caption;

namespace ALVITIA.Common.ControlService
{
    public enum EventType
    {
        [Caption("Начало прохода")]
        Begin,
        [Caption("Завершение прохода")]
        End,
        [Caption("Отмена прохода")]
        Fail,
        [Caption("Разрешено")]
        Access,
        [Caption("Запрещено")]
        NoAccess,
    }
}
