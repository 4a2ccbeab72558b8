/*
 * Publishes a UTF-8 string through a direct exchange to a queue, both named in app settings. The
 * constructor fills one connection factory for the instance. Each publish opens its own connection
 * and channel, declares a durable exchange and queue, binds them, and closes both when done.
 */
using System.Configuration;
using System.Text;

using RabbitMQ.Client;

namespace Customs.RallaBex.Renvelio.RabbitMQ
{
    public class RabbitQueue
    {
        private readonly ConnectionFactory factory = new ConnectionFactory();

        public RabbitQueue(string addresses, int port, string username, string password)
        {
            // The whole addresses string is set as one host name.
            factory.HostName = addresses;
            factory.Port = port;
            factory.UserName = username;
            factory.Password = password;
        }

        public void PublishMessage(string message, bool persistent)
        {
            string exchangeName = ConfigurationManager.AppSettings["Customs.RabbitMQ.ExchangeName"];
            string queueName = ConfigurationManager.AppSettings["Customs.RabbitMQ.Send.QueueName"];

            using (IConnection connection = factory.CreateConnection())
            using (IModel model = connection.CreateModel())
            {
                model.ExchangeDeclare(exchangeName, ExchangeType.Direct, true);
                model.QueueDeclare(queueName, true);
                // The routing key is the queue name, the same key BasicPublish uses below, so the
                // message reaches this queue.
                model.QueueBind(queueName, exchangeName, queueName, false, null);

                IBasicProperties properties = model.CreateBasicProperties();
                // True gives delivery mode 2, so the durable queue keeps the message across broker
                // restarts.
                properties.SetPersistent(persistent);

                model.BasicPublish(exchangeName, queueName, properties, Encoding.UTF8.GetBytes(message));
            }
        }
    }
}
