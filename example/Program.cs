// Does the terminal's part: hands the plugin the terminal's log and operations, loads it, and
// unloads it when Enter is pressed.
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            PluginContext.Log = new ConsoleLog();
            PluginContext.Operations = new HostOperations(args);
            using (new Plugin.EntryPoint())
            {
                Console.ReadLine();
            }
        }
    }

    /// <summary>
    /// Prints each line of the terminal log with its level.
    /// </summary>
    public class ConsoleLog : ILog
    {
        public void Info(string message) => Console.WriteLine("Info: " + message);
        public void Warn(string message) => Console.WriteLine("Warn: " + message);
        public void Error(string message) => Console.WriteLine("Error: " + message);
        public void Error(string message, Exception exception) => Console.WriteLine("Error: " + message + " " + exception);
    }

    /// <summary>
    /// The terminal and restaurant named on the command line: terminal name, restaurant name,
    /// department code. Without them the terminal gives no data.
    /// </summary>
    public class HostOperations : IOperationService
    {
        private readonly string[] _args;
        private readonly Guid _terminalId = Guid.NewGuid();

        public HostOperations(string[] args)
        {
            _args = args;
        }

        public Terminal GetHostTerminal() => _args.Length < 3 ? null : new Terminal { Id = _terminalId, Name = _args[0] };
        public Restaurant GetHostRestaurant() => _args.Length < 3 ? null : new Restaurant { Name = _args[1], DepartmentCode = _args[2] };
    }
}
