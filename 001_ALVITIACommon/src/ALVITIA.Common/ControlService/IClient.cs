/*
 * Callback contract that the control service uses to push each ControlMessage to connected clients
 * one-way.
 */
using System.ServiceModel;

namespace ALVITIA.Common.ControlService
{
    [ServiceContract]
    public interface IClient
    {
        [OperationContract(IsOneWay = true)]
        void ReceivedEvent(ControlMessage inMessage);
    }
}
