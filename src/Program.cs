/*
 * Reads a file and sends its text to MSMQ, RabbitMQ or both, as chosen by command-line switches.
 * Main parses the arguments into Options, then Command runs each selected sender in turn and
 * prints the elapsed seconds. Each sender catches and prints its own exceptions, so a failure in
 * one does not stop the other. RabbitMQ connection details come from application settings. The
 * program name and version feed both the heading and the usage text.
 */
using System;
using System.IO;
using System.Reflection;

using X3Platform.CommandLine;
using X3Platform.CommandLine.Text;

using X3Platform.Util;

using Customs.RallaBex.Renvelio.Model;

namespace Customs.RallaBex.Renvelio.Terminal
{
    public static class Program
    {
        static readonly AssemblyName program = Assembly.GetExecutingAssembly().GetName();

        static readonly HeadingInfo headingInfo = new HeadingInfo(program.Name, String.Format("{0}.{1}", program.Version.Major, program.Version.Minor));
        
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                
                Options options = new Options();

                // With no arguments, the usage text goes to standard output and the process ends
                // with code 0 before any parsing happens.
                if (args.Length == 0)
                {
                    Console.WriteLine(options.GetUsage());
                    Environment.Exit(0);
                }

                X3Platform.CommandLine.Parser cmd = new X3Platform.CommandLine.Parser(with => with.HelpWriter = Console.Error);

                // Strict parsing calls the callback on bad input, which ends the process with code
                // 1. Help and error text from the parser go to standard error.
                if (cmd.ParseArgumentsStrict(args, options, () => Environment.Exit(1)))
                {                    
                    Command(options);
                }
            }
            catch (Exception ex)
            {
                // Errors escaping parsing or Command are printed with a millisecond timestamp, and
                // the process still exits with code 0 below.
                Console.WriteLine("{" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "}");

                Console.WriteLine(ex);
            }

            Environment.Exit(0);
        }

        private static void Command(Options options)
        {
            TimeSpan startTicks = new TimeSpan(DateTime.Now.Ticks);

            if (options.MSMQ)
            {
                MSMQSendMessage(options);
            }

            // Both switches may be set, in which case MSMQ is sent first and RabbitMQ second, and
            // each reads the file again. With neither switch set, only the timing line is printed.
            if (options.RabbitMQ)
            {
                RabbitMQSendMessage(options);
            }

            TimeSpan endTicks = new TimeSpan(DateTime.Now.Ticks);

            CommandLineHelper.SetTextColor(CommandLineHelper.Foreground.DarkYellow);

            // Subtracting the end from the start gives a negative span, and Duration makes it
            // positive, so 1.5 seconds of work prints as 1.5.
            Console.WriteLine("\r\n执行结束，共耗时{0}秒。", startTicks.Subtract(endTicks).Duration().TotalSeconds);

            CommandLineHelper.SetTextColor(CommandLineHelper.Foreground.Default);
        }

        private static void MSMQSendMessage(Options options)
        {
            try
            {
                MSMQ.DataQueue queue = new MSMQ.DataQueue();

                DataMessageInfo messageObject = new DataMessageInfo();
                // The label is the file name without folder or extension, followed by a 14-digit
                // local timestamp. For example, data/example.xml yields "example_" followed by the
                // yyyyMMddHHmmss time.
                messageObject.Label = Path.GetFileNameWithoutExtension(options.File) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                messageObject.FileData = File.ReadAllText(options.File);
                queue.Send(messageObject);

                Console.WriteLine("\r\nfinished.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        private static void RabbitMQSendMessage(Options options)
        {
            try
            {
                // Connection details are read from application settings on each call. If the port
                // setting is missing, Convert.ToInt32 turns it into 0.
                RabbitMQ.RabbitQueue queue = new RabbitMQ.RabbitQueue(                   
                      System.Configuration.ConfigurationManager.AppSettings["Customs.RabbitMQ.Addresses"],
                    Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["Customs.RabbitMQ.Port"]),
                      System.Configuration.ConfigurationManager.AppSettings["Customs.RabbitMQ.Username"],
                      System.Configuration.ConfigurationManager.AppSettings["Customs.RabbitMQ.Password"]);

                Console.WriteLine("RabbitMQ Addresses: {0}", System.Configuration.ConfigurationManager.AppSettings["Customs.RabbitMQ.Addresses"]);
                Console.WriteLine("RabbitMQ ExchangeName: {0}", System.Configuration.ConfigurationManager.AppSettings["Customs.RabbitMQ.ExchangeName"]);
                Console.WriteLine("RabbitMQ Send QueueName: {0}", System.Configuration.ConfigurationManager.AppSettings["Customs.RabbitMQ.Send.QueueName"]);

                queue.PublishMessage(File.ReadAllText(options.File), true);

                Console.WriteLine("\r\nfinished.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        sealed class Options
        {
            [Option("msmq", HelpText = "MSMQ 消息队列。")]
            public bool MSMQ { get; set; }

            [Option("rabbitmq", HelpText = "RabbitMQ 消息队列。")]
            public bool RabbitMQ { get; set; }

            /// <summary>
            /// Both senders read this path, and a relative path resolves against the current
            /// working directory.
            /// </summary>
            [Option("file", DefaultValue = "data/example.xml", HelpText = "文件路径。")]
            public string File { get; set; }

            [HelpOption(HelpText = "显示帮助信息。")]
            public string GetUsage()
            {
                HelpText helpText = new HelpText(headingInfo);

                helpText.AdditionalNewLineAfterOption = true;
                helpText.Copyright = new CopyrightInfo("maintainer@mail.example", 2020, DateTime.Now.Year);

                helpText.AddPreOptionsLine("Usage:");
                helpText.AddPreOptionsLine(String.Format("  {0} --msmq", program.Name));
                helpText.AddPreOptionsLine(String.Format("  {0} --msmq --file data/example.xml", program.Name));

                helpText.AddPreOptionsLine(String.Format("  {0} --rabbitmq", program.Name));
                helpText.AddPreOptionsLine(String.Format("  {0} --rabbitmq --file data/example.xml", program.Name));
                                               
                helpText.AddPreOptionsLine(String.Format("  {0} --help", program.Name));

                helpText.AddOptions(this);

                // The HelpText is converted to its string form on return.
                return helpText;
            }
        }

    }
}
