/*
 * Sends a message's file text as the body and its label as the message label to one MSMQ queue,
 * opened once from the configured path.
 */
using System.Configuration;
using System.Messaging;

using Customs.RallaBex.Renvelio.Model;

namespace Customs.RallaBex.Renvelio.MSMQ
{
    public class DataQueue
    {
        private readonly MessageQueue queue;

        public DataQueue()
        {
            queue = new MessageQueue(ConfigurationManager.AppSettings["Customs.MSMQ.Path"]);
        }

        public void Send(DataMessageInfo messageObject)
        {
            queue.Send(messageObject.FileData, messageObject.Label);
        }
    }
}
