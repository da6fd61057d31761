/*
 * Pairs a PInfoType tag with a text fragment; both are set only in the constructor.
 */
namespace ALVITIA.Common.Log
{
    public class LogParseTag
    {
        public PInfoType Tag { get; private set; }

        public string TextContains { get; private set; }

        public LogParseTag(PInfoType inTag, string inTextContains)
        {
            Tag = inTag;
            TextContains = inTextContains;
        }
    }
}
