/*
 * WCF contract for a control service that sends callbacks through IClient, letting clients log in
 * and out, test the connection and send commands.
 */
using System.ServiceModel;
using System.Xml.Serialization;

namespace ALVITIA.Common.ControlService
{
    [ServiceContract(Namespace = "http://vendor.example/ski2", CallbackContract = typeof(IClient), SessionMode = SessionMode.Allowed)]
    public interface IService
    {
        [OperationContract(IsOneWay = true)]
        void LogIn();

        [OperationContract(IsOneWay = true)]
        void LogOut();

        /// <summary>
        /// The only request-reply operation here: the caller waits for a CSResult, while the other
        /// operations return at once without a reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        CSResult SendCommand(ControlServiceCommand inCommand);

        [OperationContract(IsOneWay = true)]
        void TestConnection();
    }
}
