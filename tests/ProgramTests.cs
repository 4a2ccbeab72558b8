/*
 * Runs the built terminal exe under mono with various switches and checks its exit code, output
 * and the messages it leaves behind. Run starts the process from the repository root. Drain
 * empties a queue through a default broker connection and keeps the messages that hold a marker.
 * Each test writes a temp file whose name and content are a fresh GUID marker, so it finds only
 * its own messages even when the queues hold others.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

using RabbitMQ.Client;

using Xunit;

namespace Customs.RallaBex.Renvelio.Terminal.Tests
{
    // Runs the built exe under mono, as a user does.
    public class ProgramTests
    {
        static (int Code, string Out, string Err) Run(params string[] args)
        {
            // The four parent steps climb from tests/bin/<configuration>/<framework>/ to the
            // repository root, so the relative exe path below resolves.
            ProcessStartInfo info = new ProcessStartInfo("mono", args) { WorkingDirectory = AppContext.BaseDirectory + "../../../..", RedirectStandardOutput = true, RedirectStandardError = true };
            // Parent.Name is the test build's configuration folder, so the exe comes from the same
            // configuration. Inserting at index 0 makes the exe mono's first argument, ahead of
            // the switches.
            info.ArgumentList.Insert(0, String.Format("src/bin/{0}/net48/Customs.RallaBex.Renvelio.Terminal.exe", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name));
            // This makes the process write UTF-8, so the Chinese help text in the assertions
            // compares equal.
            info.Environment["LANG"] = "C.UTF-8";
            using Process process = Process.Start(info);
            // Standard error is read asynchronously while standard output is read to its end, so
            // neither pipe can fill up and block the child.
            string error = process.StandardError.ReadToEndAsync().Result;
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output, error);
        }

        // Empties the queue; returns the messages whose body holds text.
        static List<BasicGetResult> Drain(string queue, string text)
        {
            List<BasicGetResult> found = new List<BasicGetResult>();
            using IConnection connection = new ConnectionFactory().CreateConnection();
            using IModel model = connection.CreateModel();
            // With auto-acknowledge, each get removes the message, and the loop ends when the
            // queue is empty, so non-matching messages are discarded too.
            for (BasicGetResult result; (result = model.BasicGet(queue, true)) != null;)
            {
                if (Encoding.UTF8.GetString(result.Body.Span).Contains(text))
                {
                    found.Add(result);
                }
            }
            return found;
        }

        [Fact]
        public void BareCallPrintsUsageAndBadSwitchPrintsItToStandardError()
        {
            (int code, string output, string error) = Run();
            Assert.Equal(0, code);
            Assert.Contains("Customs.RallaBex.Renvelio.Terminal 1.0", output);
            Assert.Contains("Customs.RallaBex.Renvelio.Terminal --msmq --file data/example.xml", output);
            // The option name is padded to 12 columns, so "file" is followed by eight spaces.
            Assert.Contains("--file        (Default: data/example.xml) 文件路径。", output);

            (code, output, error) = Run("--bogus");
            // An unknown switch fails strict parsing, exits with code 1 and writes the help to
            // standard error.
            Assert.Equal(1, code);
            Assert.Contains("--help        显示帮助信息。", error);
        }

        [Fact]
        public void MsmqSendsFileWithLabel()
        {
            string text = "msmq-" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.GetTempPath() + text, text);
            (int code, string output, _) = Run("--msmq", "--file", Path.GetTempPath() + text);
            Assert.Equal(0, code);
            Assert.Contains("finished.", output);
            BasicGetResult message = Assert.Single(Drain("private$\\renvelio", text));
            // The label header must be the file name, an underscore and exactly 14 digits.
            Assert.Matches("^" + text + "_\\d{14}$", Encoding.UTF8.GetString((byte[])message.BasicProperties.Headers["Label"]));

            (code, output, _) = Run("--msmq", "--file", "missing.xml");
            // A missing file still exits with code 0, and the exception name and the closing
            // timing line go to standard output.
            Assert.Equal(0, code);
            Assert.Contains("FileNotFoundException", output);
            Assert.Contains("执行结束，共耗时", output);
        }

        [Fact]
        public void RabbitMqAndMsmqSendTheFile()
        {
            string text = "rabbitmq-" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.GetTempPath() + text, text);
            Assert.Contains("RabbitMQ Send QueueName: renvelio.send", Run("--msmq", "--rabbitmq", "--file", Path.GetTempPath() + text).Out);
            BasicGetResult message = Assert.Single(Drain("renvelio.send", text));
            Assert.Equal(text, Encoding.UTF8.GetString(message.Body.Span));
            // Mode 2 shows the message was published as persistent.
            Assert.Equal(2, message.BasicProperties.DeliveryMode);
            // With both switches, the file also reaches the MSMQ queue.
            Assert.Single(Drain("private$\\renvelio", text));
        }
    }
}
