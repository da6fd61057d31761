/*
 * Classifies where a point falls relative to a clip rectangle or its markers.
 */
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
