// Stand-in for Awesome.Iiko.ViewSession, the library that hosts the plugin's windows on the
// terminal; no window runs here, so it only logs.
using Serilog;

namespace Awesome.Iiko.ViewSession
{
    public static class ViewSession
    {
        public static void Initialize()
        {
            Log.Information("View session started");
        }

        public static void Shutdown()
        {
            Log.Information("View session shut down");
        }
    }
}
