// Stand-in for the plugin's core, which these sources don't hold: it only logs what it is asked
// to do and hands back one subscription.
using System;
using System.Collections.Generic;
using Serilog;

namespace SailPlayPlugin
{
    public static class PluginContext
    {
        public static void Initialize()
        {
            Log.Information("Plugin context ready");
        }
    }

    public static class Plugin
    {
        public static void Run(Stack<IDisposable> subscriptions, string projectName, string releaseType, string releaseVersion)
        {
            Log.Information("Plugin running: {ProjectName}, version {ReleaseVersion}, env {ReleaseType}", projectName, releaseVersion, releaseType);
            subscriptions.Push(new Subscription());
        }

        public static void Stop()
        {
            Log.Information("Plugin stopping");
        }

        private sealed class Subscription : IDisposable
        {
            public void Dispose()
            {
                Log.Information("Subscription released");
            }
        }
    }
}
