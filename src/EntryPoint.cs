/*
 * Hosts the plugin inside the iiko front. The constructor builds a global Serilog logger, starts
 * the view session and then calls SailPlayPlugin.Plugin.Run, passing it a shared stack of
 * IDisposable subscriptions. The logger sends each event to an HTTP endpoint, to Sentry and to the
 * host's own log through IikoSink. Dispose undoes startup in reverse: it stops the plugin,
 * disposes subscriptions newest first, shuts the view session and finally flushes the logger.
 * Consts supplies the identity values used for tags and the endpoints read from the environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Awesome.Iiko.ViewSession;
using Plugin.Extensions;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Organization;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.Http;

using Log = Serilog.Log;

namespace Plugin
{
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EntryPoint : Resto.Front.Api.IFrontPlugin
    {
        // Subscriptions
        private readonly Stack<IDisposable> subscriptions;
        public EntryPoint()
        {
            // The stack is created before the try, so Dispose can still drain it when startup
            // fails partway; Run receives it and can push subscriptions onto it.
            subscriptions = new Stack<IDisposable>();

            try
            {
                // The logger is built first so that view session and plugin startup already log
                // through every sink.
                InitializeComponents();
                
                ViewSession.Initialize();
                
                SailPlayPlugin.Plugin.Run(subscriptions, Consts.ProjectName, Consts.ReleaseType, Consts.ReleaseVersion);
                // Warning level passes Sentry's MinimumEventLevel, so each start is recorded as a
                // Sentry event, and IikoSink writes it to the host log as Warn.
                Log.Warning("Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}", Consts.ProjectName, Consts.ReleaseVersion, Consts.ReleaseType);
            }
            catch (Exception e)
            {
                // The host log is used here because the failure may come before the Serilog logger
                // exists; anything later in the try is skipped, so the plugin stays loaded but not
                // started.
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }
        }

        private void InitializeComponents()
        {
            InitializeLogger();
            SailPlayPlugin.PluginContext.Initialize();
        }
        
        private static void InitializeLogger()
        {
            // Replaces the static Serilog logger; with no MinimumLevel call, events below
            // Information are dropped before they reach any sink.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", Consts.ProjectName)
                .Enrich.WithProperty("SourceName", Consts.SourceName)
                .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
                .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
                .WriteTo.Http(Consts.ElkUrl, queueLimitBytes: null)
                .WriteTo.Sentry(item =>
                {
                    item.Dsn = Consts.SentryDsn;
                    item.SendDefaultPii = true;
                    item.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                    item.MaxBreadcrumbs = 100;
                    
                    item.Environment = Consts.ReleaseType;
                    item.Release = Consts.ReleaseVersion;
                    // Information and above are kept as breadcrumbs, up to the last 100, and
                    // attached to later events; only Warning and above are sent as events.
                    item.MinimumBreadcrumbLevel = LogEventLevel.Information;
                    item.MinimumEventLevel = LogEventLevel.Warning;
                    item.DefaultTags.Add("ProjectName", Consts.ProjectName);
                    item.DefaultTags.Add("SourceName", Consts.SourceName);
                    item.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
                    item.DefaultTags.Add("ReleaseType", Consts.ReleaseType);
                    
                    // Adds the host terminal and restaurant identity so that Sentry events can be
                    // told apart per terminal.
                    AddIikoTags(item);
                })
                .WriteTo.IikoSink()
                .CreateLogger();
        }
        
        private static void AddIikoTags(Sentry.Serilog.SentrySerilogOptions item)
        {
            // The host API is queried once at logger set-up, so these tags stay fixed for the life
            // of this logger.
            var terminal = Resto.Front.Api.PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal.Name);
            
            var restaurant = Resto.Front.Api.PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", restaurant.Name);
            item.DefaultTags.Add("DepartmentCode", restaurant.DepartmentCode);
        }

        public void Dispose()
        {
            try
            {
                // The plugin is stopped before its subscriptions are disposed.
                SailPlayPlugin.Plugin.Stop();
            }
            catch (InvalidComObjectException) // when app is stopped invalid com object comes 
            {
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }

            // Pop removes each entry before Dispose runs, so a subscription that throws is logged
            // once and dropped rather than retried forever; disposal order is newest first.
            while (subscriptions.Any())
            {
                try
                {
                    subscriptions.Pop().Dispose();
                }
                catch (InvalidComObjectException) // when app is stopped invalid com object comes here
                {
                }
                catch (Exception e)
                {
                    Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
                }
            }
            
            try
            {
                // This runs after every subscription is released, and its own failure is caught so
                // the logger still gets flushed.
                ViewSession.Shutdown();
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }
            
            // The logger is flushed last so that events logged during the shutdown steps above
            // still reach the HTTP and Sentry sinks; the final message goes straight to the host
            // log because Serilog is closed by then.
            Log.CloseAndFlush();
            Resto.Front.Api.PluginContext.Log.Info("Plugin stopped.");
        }
    }

    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;
        
        // Settings, so both can point at this machine; with no SENTRY_DSN the error tracker stays off.
        public static string SentryDsn => Environment.GetEnvironmentVariable("SENTRY_DSN");
        /// <summary>
        /// ELK_URL falls back to a fixed endpoint when it is unset, while SentryDsn has no fallback
        /// and can be null.
        /// </summary>
        public static string ElkUrl => Environment.GetEnvironmentVariable("ELK_URL") ?? "https://logs.example";

        /// <summary>
        /// These values become both Serilog properties and Sentry tags, and version and type also
        /// set Sentry's Release and Environment.
        /// </summary>
        public const string ReleaseVersion = "9.4.18";
        public const string ReleaseType = "dev";
        
        public const string ProjectName = "iiko-sailplay";
        public const string SourceName = "plugin";
        public const string PluginName = "SailPlayPlugin";
    }
}
