/*
 * Hosts the plugin through the example terminal's ConsoleLog and HostOperations and compares
 * everything printed to the console with the expected terminal log lines. xUnit builds a new
 * instance for each test, so the constructor redirects the console to a fresh writer and sets the
 * shared log first. Run sets the host operations from its arguments, then creates and at once
 * disposes EntryPoint, so one call covers both start and stop. The last test points ELK_URL and
 * SENTRY_DSN at a log server stub on a free loopback port.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Example;
using Plugin;
using Plugin.Extensions;
using Resto.Front.Api;
using Serilog;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Hosts the plugin as the example terminal does and reads the terminal log it prints. The
    /// tests share the terminal's context and the console, so they stay in one class and run one
    /// at a time.
    /// </summary>
    public class PluginTests
    {
        private readonly StringWriter _output = new StringWriter();

        public PluginTests()
        {
            Console.SetOut(_output);
            PluginContext.Log = new ConsoleLog();
        }

        [Fact]
        public void TerminalLogSinkMapsLevels()
        {
            // Under de-DE, 1.5 renders as "1,5". The expected lines show that Fatal comes out as
            // Warn, and that an exception follows the message after a space.
            var logger = new LoggerConfiguration().WriteTo.IikoSink(new CultureInfo("de-DE")).CreateLogger();
            logger.Information("{Value}", 1.5);
            logger.Warning("warning");
            logger.Fatal("fatal");
            logger.Error("error");
            logger.Error(new InvalidOperationException("boom"), "failed");

            Assert.Equal(Lines("Info: 1,5", "Warn: warning", "Warn: fatal", "Error: error", "Error: failed System.InvalidOperationException: boom"), _output.ToString());
        }

        [Fact]
        public void StartThenStop()
        {
            // String properties render in quotes. Stopping is expected to release the subscription
            // before the view session shuts down.
            Assert.Equal(Lines(
                "Info: Plugin context ready",
                "Info: View session started",
                $"Info: Plugin running: \"{Consts.ProjectName}\", version \"{Consts.ReleaseVersion}\", env \"{Consts.ReleaseType}\"",
                $"Warn: Start project:\"{Consts.ProjectName}\", version:\"{Consts.ReleaseVersion}\", env:\"{Consts.ReleaseType}\"",
                "Info: Plugin stopping",
                "Info: Subscription released",
                "Info: View session shut down",
                "Info: Plugin stopped."), Run("Till 1", "Cafe North", "D-17"));
        }

        [Fact]
        public void StartupFailureReachesTerminalLog()
        {
            // With no arguments, the terminal and restaurant are null. The expected output is an
            // error with a NullReferenceException, no "Start project" line, and still the final
            // "Plugin stopped." line.
            var output = Run();

            Assert.StartsWith("Error: ", output);
            Assert.Contains("System.NullReferenceException", output);
            Assert.DoesNotContain("Start project", output);
            Assert.EndsWith(Lines("Info: Plugin stopped."), output);
        }

        [Fact]
        public void EventsReachLogServerAndErrorTracker()
        {
            // Port 0 lets the system pick a free port. The probe stops at once so that
            // HttpListener can bind to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var requests = new ConcurrentQueue<string>();
            Task.Run(() => LogServer.Program.Serve(listener, requests.Enqueue));
            Environment.SetEnvironmentVariable("ELK_URL", url);
            Environment.SetEnvironmentVariable("SENTRY_DSN", url.Replace("//", "//public@") + "1");
            try
            {
                Run("Till 1", "Cafe North", "D-17");
            }
            finally
            {
                // These are cleared in finally, so later tests run without the servers even if Run
                // throws.
                Environment.SetEnvironmentVariable("ELK_URL", null);
                Environment.SetEnvironmentVariable("SENTRY_DSN", null);
                listener.Close();
            }

            Assert.Contains(requests, r => r.StartsWith("/" + Environment.NewLine) && r.Contains("Start project"));
            Assert.Contains(requests, r => r.StartsWith("/api/1/envelope/")
                && r.Contains("\"TerminalName\":\"Till 1\",\"RestaurantName\":\"Cafe North\",\"DepartmentCode\":\"D-17\""));
        }

        private string Run(params string[] args)
        {
            PluginContext.Operations = new HostOperations(args);
            new EntryPoint().Dispose();
            return _output.ToString();
        }

        private static string Lines(params string[] lines)
        {
            // Console.WriteLine ends every line with a newline, so the last line needs one too.
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }
    }
}
