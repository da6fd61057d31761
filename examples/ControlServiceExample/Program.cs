/*
 * Runs a control service and a console client in one process. The program starts the service with
 * a command handler and connection callbacks, then connects over net.tcp and logs in. It
 * broadcasts one monitor event for each event name given after the address, sends a pass command,
 * logs out and stops the service. Sleeps between steps give the asynchronous callbacks time to
 * print.
 */
using System;
using System.ServiceModel;
using System.Threading;
using ALVITIA.Common.ControlService;
using ALVITIA.Common.Log;

namespace ControlServiceExample
{
    /// <summary>
    /// Пример: служба управления и консольный клиент.
    /// mono ControlServiceExample.exe [адрес] [событие ...], например
    /// mono ControlServiceExample.exe net.tcp://localhost:43210/DKControlService Begin Access End
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "net.tcp://localhost:43210/" + ControlServiceManager.DEFAULT_NAME;
            using (var logger = new Logger(Priority.Medium))
            {
                var manager = new ControlServiceManager(logger, address) { Enabled = true, Security = SecurityMode.None };
                manager.SetCommandProcesser(cmd =>
                {
                    var pass = cmd as CSPassCommand;
                    // Only a CSPassCommand gets a true result; any other command is answered false
                    // with a comment.
                    return new CSResult { Result = pass != null, Comment = pass != null ? "Проход по карте " + pass.Card + " на считывателе " + pass.ReaderId : "Неизвестная команда" };
                });
                manager.ClientConnected = client => Console.WriteLine("ClientConnected: {0}", client.GetHashCode());
                manager.ClientDisconnected = client => Console.WriteLine("ClientDisconnected: {0}", client.GetHashCode());
                manager.Start();

                DuplexChannelFactory<IService> factory = null;
                try
                {
                    // The InstanceContext holds the client's callback object for the duplex
                    // channel. The binding uses no security, matching the service, and its second
                    // argument enables reliable sessions.
                    factory = new DuplexChannelFactory<IService>(new InstanceContext(new ConsoleClient(address)), new NetTcpBinding(SecurityMode.None, true), new EndpointAddress(address));
                    var service = factory.CreateChannel();
                    service.LogIn();
                    Thread.Sleep(500);

                    for (var i = 1; i < args.Length; i++)
                    {
                        EventType eventType;
                        // TryParse also accepts numbers, so IsDefined rejects strings like "99"
                        // that parse but name no member.
                        if (!Enum.TryParse(args[i], out eventType) || !Enum.IsDefined(typeof(EventType), eventType))
                        {
                            Console.WriteLine("Неизвестное событие: {0}", args[i]);
                            continue;
                        }
                        // The argument index fills the numeric fields and suffixes; for example,
                        // the second argument gives Reader2 and CARD2.
                        manager.SendMonitorInfoAll("Example", DateTime.Now, ControlStatus.Normal, i, "Reader" + i, "CARD" + i, eventType, "Событие " + args[i], i);
                    }
                    Thread.Sleep(500);

                    var result = service.SendCommand(new CSPassCommand { Card = "CARD1", ReaderId = 1, UserId = 1 });
                    Console.WriteLine("CSResult: {0} {1}", result.Result, result.Comment);

                    service.LogOut();
                    Thread.Sleep(500);
                    factory.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Нет связи со службой: {0}", e.Message);
                    // Abort drops the factory at once, whereas Close on a faulted channel can
                    // throw.
                    if (factory != null) factory.Abort();
                }
                manager.Stop();
            }
        }
    }
}
