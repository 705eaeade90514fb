/*
 * Tests the wake-up service's start and the two WaLogger classes, all through the one log file
 * named after the test process. OnStart is protected, so StartableService exposes it. The log file
 * persists across tests, so each test counts lines before acting and checks only what was added.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WakeUpMqttBrokerReceiver;
using Xunit;

namespace Tests
{
    // The service and both loggers write <process name>.Log beside the test assembly.
    public class WakeUpServiceTests
    {
        private static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            Process.GetCurrentProcess().ProcessName + ".Log");

        private class StartableService : Service1
        {
            public void Start() { OnStart(new string[0]); }
        }

        private static string[] LogLines()
        {
            return File.Exists(LogFile) ? File.ReadAllLines(LogFile) : new string[0];
        }

        [Fact]
        public async Task OnStartSendsOneGetAndLogsNothing()
        {
            // Listens on loopback port 80, reads the request line and headers up to the blank
            // line, and answers 200 with the body "{}". It returns the request line for the
            // assertion.
            var listener = new TcpListener(IPAddress.Loopback, 80);
            listener.Start();
            try
            {
                var requestLine = Task.Run(() =>
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream);
                        var first = reader.ReadLine();
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        var answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\n{}");
                        stream.Write(answer, 0, answer.Length);
                        return first;
                    }
                });
                var before = LogLines().Length;

                new StartableService().Start();

                Assert.Equal("GET /waconfig/api/version HTTP/1.1", await requestLine);
                // A successful request must add no lines to the log.
                Assert.Equal(before, LogLines().Length);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void OnStartLogsTheErrorWhenTheWebInterfaceIsDown()
        {
            // Nothing listens on port 80 here, so the request fails. The first new log line must
            // carry the WebException at error level.
            var before = LogLines().Length;

            new StartableService().Start();

            var added = LogLines().Skip(before).ToArray();
            Assert.Contains("[Error]System.Net.WebException", added[0]);
        }

        [Fact]
        public void LoggersWriteTimeNamespaceLevelAndMessage()
        {
            var logger = new WaLogger();
            logger.SetNameSpace("Test");
            logger.Info("value {0}", 5);
            new ExecuteAccessSQL.WaLogger().Fatal("stop");

            // After reversing, last[0] is the Fatal line and last[1] the Info line. The
            // ExecuteAccessSQL logger writes no namespace bracket.
            var last = LogLines().Reverse().Take(2).ToArray();
            Assert.Matches(new Regex(@"^\[\d\d/\d\d/\d\d \d\d:\d\d:\d\d\] \[Test\] \[Info\]value 5$"), last[1]);
            Assert.Matches(new Regex(@"^\[\d\d/\d\d/\d\d \d\d:\d\d:\d\d\] \[Fatal\]stop$"), last[0]);
        }

        [Fact]
        public void LogFileOfTwoMegabytesIsKeptAsBakAndEmptied()
        {
            // 2 × 1024 × 1024 = 2,097,152 bytes. The next write must move that content unchanged
            // to .Bak and start a fresh log holding only the new line.
            File.WriteAllText(LogFile, new string('x', 2 * 1024 * 1024));

            new WaLogger().Warn("after");

            Assert.Equal(2 * 1024 * 1024, new FileInfo(LogFile + ".Bak").Length);
            Assert.EndsWith("] [Warn]after", Assert.Single(LogLines()));
        }
    }
}
