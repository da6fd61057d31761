/*
 * Checks that EnumView turns ControlStatus into Id, Value and Caption entries in declaration
 * order, taking captions from the fields and falling back to the value's name when a field has
 * none.
 */
using System.Linq;
using ALVITIA.Common;
using ALVITIA.Common.ControlService;
using ALVITIA.Common.Log;
using Xunit;

namespace ALVITIA.Tests
{
    public class CaptionTests
    {
        [Fact]
        public void EnumViewGivesCaptionsOfFields()
        {
            var views = EnumView.Create<ControlStatus>();
            Assert.Equal(new[] { 0, 1, 2, 3 }, views.Select(v => v.Id));
            Assert.Equal(new object[] { ControlStatus.Normal, ControlStatus.Valid, ControlStatus.Risk, ControlStatus.Attention }, views.Select(v => v.Value));
            // The captions come back in the same order as the ids and values, so the three
            // sequences line up index by index.
            Assert.Equal(new[] { "Норм", "Отл", "Уд", "Неуд" }, views.Select(v => v.Caption));
            Assert.Equal("Запрещено", EnumView.GetCaption(EventType.NoAccess));
            Assert.Equal("Запрещено", EnumView.GetCaption(EventType.NoAccess));
        }

        [Fact]
        public void ValueWithoutCaptionGivesItsName()
        {
            Assert.Equal("PassBegin", EnumView.GetCaption(PInfoState.PassBegin));
        }
    }
}
