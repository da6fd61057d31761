/*
 * Pairs a client with its WCF channel and passes each posted control message to a WCFTaskedThread.
 * That queue is created and started in the constructor with the client's ReceivedEvent as its
 * handler. Abort state and any captured exception are read straight from the queue.
 */
using System;
using System.ServiceModel;

namespace ALVITIA.Common.ControlService
{
    class ClientWrapper : IDisposable
    {
        private readonly WCFTaskedThread _taskQueue;

        public ClientWrapper(IClient inClient, IContextChannel inChannel)
        {
            CommunicationChannel = inChannel;
            Client = inClient;

            _taskQueue = new WCFTaskedThread(Client.ReceivedEvent);
            _taskQueue.Start();
        }

        public IClient Client
        {
            get;
            private set;
        }

        public bool IsAborted
        {
            get { return _taskQueue.IsAborted; }
        }

        public Exception ExceptionThrowed
        {
            get { return _taskQueue.ExceptionThrowed; }
        }

        public IContextChannel CommunicationChannel
        {
            get;
            private set;
        }

        public void Post(ControlMessage inMessage)
        {
            // Only queues the message rather than calling the client directly.
            _taskQueue.AddTask(inMessage);
        }

        public void Dispose()
        {
            _taskQueue.Dispose();
        }
    }
}
