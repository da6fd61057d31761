using ALVITIA.Common.BoostedCollections;
using ALVITIA.Common.Helpers;

namespace ALVITIA.Common.ImageCutter
{
    enum ClipRectPointTypes
    {
        InsideClipRect,
        OusideClipRect,
        OnULMarker,
        OnDRMarker
    }
}
