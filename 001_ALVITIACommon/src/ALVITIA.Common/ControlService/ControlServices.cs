/*
 * Defines the data contracts for commands sent to the control service and the result it returns.
 * Each of the four command subclasses is listed as a KnownType on the abstract base, so the
 * serializer can carry them where the base type is declared. Controller commands carry an MCU id
 * and command type, raw port commands carry bytes, and pass commands carry card, reader, user and
 * the sender's computer name.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace ALVITIA.Common.ControlService
{
    [DataContract]
    [KnownType(typeof(CSControllerCommand))]
    [KnownType(typeof(CSPortRawCommand))]
    [KnownType(typeof(CSPortCommand))]
    [KnownType(typeof(CSPassCommand))]
    public abstract class ControlServiceCommand
    {
        protected ControlServiceCommand()
        {

        }
    }

    [DataContract]
    public class CSControllerCommand : ControlServiceCommand
    {
        [DataMember]
        public CSCommandType CommandType;
        
        [DataMember]
        public int McuId;

        public CSControllerCommand(int inMcuId, CSCommandType inCmdType)
        {
            McuId = inMcuId;
            CommandType = inCmdType;
        }
    }

    [DataContract]
    public abstract class CSPortCommand : ControlServiceCommand
    {
        private int CommunicationPortId;
        protected CSPortCommand()
        {
            
        }
    }

    [DataContract]
    public class CSPortRawCommand : CSPortCommand
    {
        [DataMember]
        public Byte[] RawData;
        public CSPortRawCommand()
        {
        }
    }
    [DataContract]
    public class CSPassCommand : ControlServiceCommand
    {
        [DataMember]
        public string Card;
        [DataMember]
        public int ReaderId;
        [DataMember]
        public int UserId;

        public CSPassCommand()
        {
            // Stays "Unknown" if reading the machine name throws, so construction never fails on
            // it.
            ComputerName = "Unknown";

            try {
                ComputerName = Environment.MachineName;
            } catch {
            }
        }

        /// <summary>
        /// DataMember also serializes members with non-public setters, so the sender's value is
        /// restored on the receiving side.
        /// </summary>
        [DataMember]
        public String ComputerName
        {
            get;
            private set;
        }
    }
    [DataContract]
    public class CSResult
    {
        [DataMember]
        public string Comment;
        [DataMember]
        public bool Result;
    }
}
