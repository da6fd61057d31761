/*
 * Hosts a WCF net.tcp service whose service type is Logging, keeps the list of connected callback
 * clients and pushes ControlMessage objects to them. A caller builds the manager with a logger and
 * an address, sets Enabled, then calls Start. LogIn and LogOut register and drop clients, raising
 * ClientConnected and ClientDisconnected on separate threads. SendMonitorInfoAll posts to every
 * live client and prunes aborted ones. The _clients list is shared by these three paths, and each
 * of them locks the list itself before touching it; incoming commands go through SendCommand to
 * the delegate given by SetCommandProcesser.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using ALVITIA.Common.Log;

namespace ALVITIA.Common.ControlService
{
    public class ControlServiceManager
    {
        /// <summary>
        ///     Идентификатор основного табло
        /// </summary>
        public static readonly int MAIN_DASH_ID = -1;

        public static string DEFAULT_NAME = "DKControlService";
        internal static string DEFAULT_HOST = "localhost";
        /// <summary>
        /// Defaults to false; while false, Start, Stop and SendMonitorInfoAll return at once
        /// without touching the host or the clients.
        /// </summary>
        public bool Enabled;
        private string _address;
        private CSCommandProcessDelegate _cmdprocesser;
        /// <summary>
        /// Null until the first Start; later Start calls only inspect its state and build a new
        /// host once the old one is closed or has been aborted after a fault.
        /// </summary>
        private ServiceHost _host;

        /// <summary>
        ///     Log for trace
        /// </summary>
        private SimpleLogger _logger;

        /// <summary>
        /// Filled in the order host, port, path by SetParams.
        /// </summary>
        private readonly string ADDRESS_FORMAT = "net.tcp://{0}:{1}/{2}";
        private readonly int DEFAULT_PORT = 43210;
        /// <summary>
        /// Guarded by lock(_clients) in LogIn, LogOut and SendMonitorInfoAll, so additions,
        /// removals and posting never overlap.
        /// </summary>
        private readonly List<ClientWrapper> _clients = new List<ClientWrapper>();
        /// <summary>
        /// Read only when Start builds the binding, so a change takes effect the next time Start
        /// creates a host.
        /// </summary>
        public SecurityMode Security = SecurityMode.Message;

        /// <summary>
        /// The logger is set first because SetParams reports the new address through it.
        /// </summary>
        public ControlServiceManager(SimpleLogger inLogger, string inHost, string inName, int inPort)
        {
            SetLogger(inLogger);
            SetParams(inHost, inName, inPort);
        }

        public ControlServiceManager(SimpleLogger inLogger, string inAddress)
        {
            SetLogger(inLogger);
            SetAddress(inAddress);
        }

        public ClientDelegate ClientConnected { get; set; }

        public ClientDelegate ClientDisconnected { get; set; }

        public void SetCommandProcesser(CSCommandProcessDelegate inProcesser)
        {
            // Replaces any earlier processor; passing null makes SendCommand return null.
            _cmdprocesser = inProcesser;
        }

        private void SetLogger(SimpleLogger inLogger)
        {
            if (inLogger == null) throw new ArgumentNullException("inLogger");
            _logger = inLogger;
        }

        public void SetAddress(string inAddress)
        {
            _address = inAddress;
            _logger.ToLog(DEFAULT_NAME, "SetPort", "Адрес службы: \"{0}\"", _address);
        }

        public void SetParams(string inHost, string inName, int inPort)
        {
            var port = DEFAULT_PORT;
            var name = DEFAULT_NAME;
            if (inPort >= 1024) port = inPort;
            if (!string.IsNullOrWhiteSpace(inName)) name = inName;
            SetAddress(string.Format(ADDRESS_FORMAT, "0.0.0.0", port, name));
        }

        /// <summary>
        ///     Start the WCF service
        /// </summary>
        public void Start()
        {
            if (!Enabled) return;
            var methodName = "Start";
            if (_host != null)
            {
                // Aborting a faulted host moves it to Closed, so the next check lets Start build a
                // fresh host instead of reporting the old one as running.
                if (_host.State == CommunicationState.Faulted) // that means the channel faulted, so we can abort it
                {
                    _host.Abort();
                }
                if (_host.State != CommunicationState.Closed) // that means the channel is already created,
                // and it is Open or Create(new) or whatever. which is not closed
                {
                    _logger.ToLog(DEFAULT_NAME, methodName, "Служба {0} уже запущена.", DEFAULT_NAME);
                    return;
                }
            }
            try
            {
                // Logging.SetMonitor and the creation of the host for the Logging type happen
                // together under Logging.Synch, and this manager is registered before the host is
                // built and opened.
                lock (Logging.Synch)
                {
                    //create instance
                    Logging.SetMonitor(this);
                    _host = new ServiceHost(typeof (Logging));

                    //determine Uris
                    var tcpip = new Uri(_address);

                    //create the endpoints
                    var endpointAddress = new EndpointAddress(tcpip, EndpointIdentity.CreateSpnIdentity(DEFAULT_NAME));

                    var description = ContractDescription.GetContract(typeof (IService));

                    // The second NetTcpBinding argument enables reliable sessions; the endpoint
                    // identity is an SPN built from DEFAULT_NAME.
                    var endpoint = new ServiceEndpoint(description, new NetTcpBinding(Security, true),
                        endpointAddress);
                    _host.Description.Endpoints.Add(endpoint);
                    //open it, baby!
                    _host.Open();
                }
                _logger.ToLog(DEFAULT_NAME, methodName, "Служба {0} успешно запущена. SecurityMode: {1}.", DEFAULT_NAME,
                    Security);
            }
            catch (Exception e)
            {
                // Failures while building or opening the host are only logged, so _host may be
                // left holding a host that never reached Opened.
                _logger.ToLog(DEFAULT_NAME, methodName, e);
            }
        }

        /// <summary>
        ///     Stop the WCF service
        /// </summary>
        public void Stop()
        {
            if (!Enabled) return;
            var methodName = "Stop";
            if (_host == null)
                return;
            // Only an Opened or Created host is closed; a host in any other state is logged as not
            // started and left as it is.
            if (_host.State != CommunicationState.Opened && _host.State != CommunicationState.Created) // if createing, it could be closed
            { // that means the channel is in invalid state, and so return
                _logger.ToLog(DEFAULT_NAME, methodName, "Служба {0} еще не запущена.", DEFAULT_NAME);
                return;
            }
            try
            {
                _host.Close();
                _logger.ToLog(DEFAULT_NAME, methodName, "Служба {0} успешно остановлена.", DEFAULT_NAME);
            }
            catch (Exception e)
            {
                // Close failures are only logged, not rethrown.
                _logger.ToLog(DEFAULT_NAME, methodName, e);
            }
        }

        public void LogIn(IClient inClient, OperationContext inContext)
        {
            lock (_clients)
            {
                // A login that matches an existing entry by IsSameClient is ignored, so repeated
                // LogIn calls for one session add a single wrapper and raise ClientConnected once.
                Predicate<ClientWrapper> pred = (inClientWrapper) => IsSameClient(inClientWrapper.Client, inClient);
                if (_clients.Exists(pred) == false)
                {
                    _clients.Add(new ClientWrapper(inClient, inContext.Channel));
                    // The remote address comes from the incoming message properties; when that
                    // property is missing, the null-conditional access logs an empty address.
                    _logger.ToLog(DEFAULT_NAME, "LogIn", "Клиент({0}) подключен: {1}", inClient.GetHashCode(),
                        (inContext.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as
                            RemoteEndpointMessageProperty)?.Address);
                    ThrowEvent(true, inClient);
                }
            }
        }

        /// <summary>
        ///     Тот же ли клиент: Mono на каждый вызов даёт новый объект канала обратного вызова, но с тем же сеансом
        /// </summary>
        private static bool IsSameClient(IClient inFirst, IClient inSecond)
        {
            // Reference equality is tried first. Otherwise both must be context channels and the
            // first must have a non-null SessionId equal to the second's, so two channel objects
            // of one session count as one client.
            var first = inFirst as IContextChannel;
            var second = inSecond as IContextChannel;
            return inFirst == inSecond || (first != null && second != null && first.SessionId != null && first.SessionId == second.SessionId);
        }

        private void ThrowEvent(bool inConnected, IClient inClient)
        {
            // No thread is started when the matching event has no handler.
            if (inConnected)
            {
                if (ClientConnected == null)
                    return;
            }
            else
            {
                if (ClientDisconnected == null)
                    return;
            }
            // запускаем в отдельном потоке, чтобы не блокировать работу
            var t = new Thread(delegate(object inState)
            {
                (inState as ClientDelegate)(inClient);
            });
            // The chosen delegate is passed as the thread's state, so the handler runs on a new
            // thread and LogIn or LogOut can release their lock without waiting for it.
            t.Start(inConnected ? ClientConnected : ClientDisconnected);
        }

        public void LogOut(IClient inClient)
        {
            lock (_clients)
            {
                Predicate<ClientWrapper> pred = (inClientWrapper) => IsSameClient(inClientWrapper.Client, inClient);
                int ind = _clients.FindIndex(pred);
                // An unknown client makes LogOut return without disposing, logging or raising an
                // event.
                if (ind < 0) return;
                // The stored client replaces the argument, so the disconnect event receives the
                // same object that was reported on connect, even when this call arrives with
                // another channel object of the same session.
                inClient = _clients[ind].Client;
                _clients[ind].Dispose();
                _clients.RemoveAt(ind);
                _logger.ToLog(DEFAULT_NAME, "LogOut", "Клиент({0}) отключен", inClient.GetHashCode());
                ThrowEvent(false, inClient);
            }
        }

        /// <summary>
        ///     Отправка сообщения клиенту
        /// </summary>
        public CSResult SendCommand(ControlServiceCommand inCommand)
        {
            // The processor's result is returned as is; with no processor the result is null.
            return _cmdprocesser != null ? _cmdprocesser(inCommand) : null;
        }

        /// <summary>
        ///     Отправка сообщения клиенту
        /// </summary>
        public void SendMonitorInfoAll(ControlMessage inMessage)
        {
            if (!Enabled) return;
            var methodName = "SendMonitorInfoAll";
            lock (_clients)
            {
                ClientWrapper clientWrapper;
                // Walking from the end lets RemoveAt drop an entry without shifting the entries
                // still to visit.
                for (int ind = _clients.Count - 1; ind >= 0; ind--)
                {
                    clientWrapper = _clients[ind];
                    if (clientWrapper.IsAborted)
                    {
                        // A stored ThreadAbortException is not logged; the message of any other
                        // stored exception is.
                        if (clientWrapper.ExceptionThrowed != null &&
                            clientWrapper.ExceptionThrowed.GetType() != typeof (ThreadAbortException))
                        {
                            _logger.ToLog(DEFAULT_NAME, methodName, clientWrapper.ExceptionThrowed.Message);
                        }
                        try
                        {
                            // Abort failures are logged and the entry is removed anyway.
                            clientWrapper.CommunicationChannel.Abort();
                        }
                        catch (Exception e)
                        {
                            _logger.ToLog(DEFAULT_NAME, methodName, e.Message);
                        }
                        _clients.RemoveAt(ind);
                    }
                    else
                    {
                        // Live clients receive the message through Post; aborted ones are detected
                        // only on a later call.
                        clientWrapper.Post(inMessage);
                    }
                }
            }
        }

        public void SendMonitorInfoAll(string inCommonSource, DateTime inTime, ControlStatus inStatus, int inReaderID,
            string inSource, string inCardCode, EventType inCurrentEventType, string inInfo, int inUniqueID)
        {
            // Wraps a single MonitorInfo in a new ControlMessage tagged with inUniqueID and
            // inCommonSource and sends it through the other overload, where the Enabled check
            // applies.
            var message = new ControlMessage(inUniqueID, inCommonSource);
            message.Infos.Add(new MonitorInfo(inTime, inStatus, inReaderID, inSource, inInfo, inCardCode, inCurrentEventType));
            SendMonitorInfoAll(message);
        }
    }
}
