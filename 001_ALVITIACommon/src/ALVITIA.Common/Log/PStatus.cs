/*
 * Status levels Valid, Attention and Error; Unknown is the zero default.
 */
namespace ALVITIA.Common.Log
{
    public enum PStatus
    {
        Unknown,
        Valid,
        Attention,
        Error
    }
}
