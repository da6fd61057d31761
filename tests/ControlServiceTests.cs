/*
 * Exercises ControlServiceManager over a real net.tcp endpoint on a free loopback port: a duplex
 * WCF client logs in, receives monitor events through its callback, sends a command and logs out.
 * The tests redirect Console.Out into a synchronized StringWriter to read what the ConsoleClient
 * and the console logger print, and they read the service's own log file, which is deleted first
 * so each test sees only its own lines. Callbacks and events arrive on other threads, so checks
 * poll with WaitFor instead of asserting at once.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using ALVITIA.Common.ControlService;
using ALVITIA.Common.Log;
using ALVITIA.Common.Log.Writer;
using Xunit;

namespace ALVITIA.Tests
{
    public class ControlServiceTests
    {
        private static string NewAddress()
        {
            return "net.tcp://localhost:" + Helpers.FreePort() + "/" + ControlServiceManager.DEFAULT_NAME;
        }

        private static DuplexChannelFactory<IService> Connect(string address, IClient client)
        {
            // The InstanceContext wraps the client so the service can call it back; the binding
            // has no security and reliable sessions turned on, to match the manager's
            // SecurityMode.None.
            return new DuplexChannelFactory<IService>(new InstanceContext(client), new NetTcpBinding(SecurityMode.None, true), new EndpointAddress(address));
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, then tests once more so the
            // result reflects the final state even when the loop ran out.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        private static string[] ServiceLog()
        {
            // The log is read as Windows-1251 so its Cyrillic lines compare equal to the expected
            // strings.
            return File.ReadAllLines(SimpleWriter.GetKey(ControlServiceManager.DEFAULT_NAME), Encoding.GetEncoding(1251));
        }

        [Fact]
        public void ClientReceivesEventsAndCommandResult()
        {
            // File.Delete does nothing when the file is absent; removing it lets the final asserts
            // see only this run's lines.
            File.Delete(SimpleWriter.GetKey(ControlServiceManager.DEFAULT_NAME));
            var output = new StringWriter();
            var saved = Console.Out;
            // Synchronized lets callback threads write while the test thread reads the same
            // writer.
            Console.SetOut(TextWriter.Synchronized(output));
            var address = NewAddress();
            IClient connected = null, disconnected = null;
            try
            {
                using (var logger = new Logger(Priority.File))
                {
                    var manager = new ControlServiceManager(logger, address) { Enabled = true, Security = SecurityMode.None };
                    // The processor casts every command to CSPassCommand, so only that type may be
                    // sent; echoing the card in the comment shows the result came from this
                    // processor.
                    manager.SetCommandProcesser(cmd => new CSResult { Result = true, Comment = "карта " + ((CSPassCommand)cmd).Card });
                    manager.ClientConnected = c => connected = c;
                    manager.ClientDisconnected = c => disconnected = c;
                    manager.Start();

                    var factory = Connect(address, new ConsoleClient(address));
                    var service = factory.CreateChannel();
                    service.LogIn();
                    // ClientConnected can fire after LogIn returns, so the test waits for it.
                    Assert.True(WaitFor(() => connected != null));

                    manager.SendMonitorInfoAll("Test", new DateTime(2026, 1, 2, 3, 4, 5), ControlStatus.Risk, 7, "Reader", "CARD42", EventType.NoAccess, "проход", 1);
                    // The callback writes to the redirected console; the test matches fragments of
                    // that output rather than whole lines.
                    Assert.True(WaitFor(() => output.ToString().Contains("\t\t7 CARD42 NoAccess")));
                    Assert.Contains(" - Test", output.ToString());
                    // The expected date text uses DateTime's default ToString, the same
                    // culture-dependent form the client prints.
                    Assert.Contains(new DateTime(2026, 1, 2, 3, 4, 5) + " Risk проход", output.ToString());

                    var result = service.SendCommand(new CSPassCommand { Card = "CARD42" });
                    Assert.True(result.Result);
                    Assert.Equal("карта CARD42", result.Comment);

                    service.LogOut();
                    Assert.True(WaitFor(() => disconnected != null));
                    // The same reference on both events shows the manager hands back the client
                    // object it stored at log-in.
                    Assert.Same(connected, disconnected);
                    factory.Close();
                    manager.Stop();
                }
            }
            finally
            {
                Console.SetOut(saved);
            }
            // Read after the using block, so the Logger has been disposed and the console
            // restored.
            var log = string.Join("\n", ServiceLog());
            // Log lines are tab-separated fields; the tabs around the method name keep it from
            // matching inside another field.
            Assert.Contains("\tStart\tСлужба DKControlService успешно запущена. SecurityMode: None.", log);
            Assert.Contains("\tLogIn\tКлиент(", log);
            Assert.Contains("\tLogOut\tКлиент(", log);
            Assert.Contains("\tStop\tСлужба DKControlService успешно остановлена.", log);
        }

        [Fact]
        public void DisabledServiceNeitherStartsNorStops()
        {
            File.Delete(SimpleWriter.GetKey(ControlServiceManager.DEFAULT_NAME));
            var address = NewAddress();
            using (var logger = new Logger(Priority.File))
            {
                // Enabled is left at its default; Start must open nothing, Stop must log nothing
                // and SendCommand must give null.
                var manager = new ControlServiceManager(logger, address);
                manager.Start();
                var factory = Connect(address, new ConsoleClient(address));
                // With nothing listening the first call fails; ThrowsAny accepts whichever
                // communication exception WCF raises.
                Assert.ThrowsAny<Exception>(() => factory.CreateChannel().TestConnection());
                // Abort rather than Close, since the factory may be faulted after the failed call.
                factory.Abort();
                manager.Stop();
                Assert.Null(manager.SendCommand(new CSPassCommand()));
            }
            // A single line in the file means neither Start nor Stop added anything.
            Assert.Single(ServiceLog());
        }

        [Fact]
        public void WrongAddressIsLoggedByStart()
        {
            File.Delete(SimpleWriter.GetKey(ControlServiceManager.DEFAULT_NAME));
            using (var logger = new Logger(Priority.File))
            {
                // An empty string cannot become a Uri; Start must catch and log that instead of
                // throwing.
                new ControlServiceManager(logger, "") { Enabled = true, Security = SecurityMode.None }.Start();
            }
            // In the second log line the third tab field holds the exception's text, which begins
            // with its type name.
            Assert.StartsWith("System.UriFormatException", ServiceLog()[1].Split('\t')[2]);
        }

        [Fact]
        public void ClientWhoseCallbackFailsIsDropped()
        {
            var output = new StringWriter();
            var saved = Console.Out;
            Console.SetOut(TextWriter.Synchronized(output));
            var address = NewAddress();
            try
            {
                // The console logger writes to the redirected Console.Out, so log lines such as
                // LogIn appear in output.
                using (var logger = new Logger(Priority.Console))
                {
                    var manager = new ControlServiceManager(logger, address) { Enabled = true, Security = SecurityMode.None };
                    manager.Start();
                    var factory = Connect(address, new ConsoleClient(address));
                    factory.CreateChannel().LogIn();
                    Assert.True(WaitFor(() => output.ToString().Contains("\tLogIn\t")));
                    // Aborting drops the client's channel without LogOut, leaving the manager
                    // holding a dead callback.
                    factory.Abort();

                    // Sends repeat until the failed callback is logged, since the broken
                    // connection may not show on the first send.
                    Assert.True(WaitFor(() =>
                    {
                        manager.SendMonitorInfoAll("Test", DateTime.Now, ControlStatus.Normal, 1, "Reader", "CARD", EventType.Begin, "событие", 1);
                        return output.ToString().Contains("\tSendMonitorInfoAll\t");
                    }));
                    // A send after the drop must log no further failure; the sleep gives any such
                    // attempt time to appear before Stop.
                    manager.SendMonitorInfoAll("Test", DateTime.Now, ControlStatus.Normal, 1, "Reader", "CARD", EventType.Begin, "после", 2);
                    Thread.Sleep(500);
                    manager.Stop();
                }
            }
            finally
            {
                Console.SetOut(saved);
            }
            // Exactly one failure line shows the dead client was removed after its first failed
            // callback.
            Assert.Single(output.ToString().Split('\n'), l => l.Contains("\tSendMonitorInfoAll\t"));
        }
    }
}
