/*
 * Implements IClient by printing each received control message to the console. It prints a header
 * with birth time and source, then one indented line per info, plus a further line with reader,
 * card and event type for infos that are MonitorInfo.
 */
using System;

namespace ALVITIA.Common.ControlService
{
    public class ConsoleClient : IClient
    {
        public ConsoleClient(string inAddress)
        {
            Console.WriteLine("ConsoleClient address {0}", inAddress);
        }

        public void ReceivedEvent(ControlMessage inMessage)
        {
            Console.WriteLine(" < {0} - {1}", inMessage.BornTime, inMessage.Source);
            foreach (var info in inMessage.Infos)
            {
                Console.WriteLine("\t{0} {1} {2}", info.EventTime, info.Status, info.Info);
                MonitorInfo monInfo = info as MonitorInfo;
                if (monInfo != null)
                {
                    Console.WriteLine("\t\t{0} {1} {2}", monInfo.ReaderID, monInfo.CardCode, monInfo.CurrentEventType);
                }
            }
        }
    }
}
