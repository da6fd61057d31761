using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ALVITIA.Common.ControlService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class Logging : IService
    {
        public static object Synch = new object();

        // Static data

        // Static members are "per AppDomain", so make sure this is a singleton!
        private static ControlServiceManager _monitor;

        //инициализация сервера
        public static void SetMonitor(ControlServiceManager inMonitor)
        {
            _monitor = inMonitor;
        }

        /// <summary>
        ///     Клиент подписывается на получение событий с табло
        /// </summary>
        public void LogIn()
        {
            var proxy = OperationContext.Current.GetCallbackChannel<IClient>();
            _monitor.LogIn(proxy, OperationContext.Current);
        }

        /// <summary>
        ///     Клиентт отписывается от получения событий с табло
        /// </summary>
        public void LogOut()
        {
            var proxy = OperationContext.Current.GetCallbackChannel<IClient>();
            _monitor.LogOut(proxy);
        }

        /// <summary>
        ///     Тест связи с сервером
        /// </summary>
        public void TestConnection()
        {
        }

        public CSResult SendCommand(ControlServiceCommand inCommand)
        {
            return _monitor.SendCommand(inCommand);
        }
    }
}
