/*
 * Delegate type for handlers that take a single ControlMessage.
 */
namespace ALVITIA.Common.ControlService
{
    public delegate void PostDelegate(ControlMessage inMessage);
}
