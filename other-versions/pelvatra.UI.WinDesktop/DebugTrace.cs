/*
 * Routes MvvmCross trace calls and debug-service requests into log4net. Each line gets a prefix
 * with the application version, a timestamp and the level. Every Trace overload formats its text
 * and passes it to Handle. Handle writes the text to the log file and, for errors only, also
 * reports it to the analytics service. The version and the analytics service are resolved lazily
 * from the MvvmCross container and cached in fields, so early traces show "Unknown" until
 * IApplicationInfoService can be resolved. IsDebugMode, StopLogging and StartLogging change the
 * shared log4net root configuration at runtime.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.Application;
using pelvatra.Core.SharedLibrary;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;
using System;
using System.IO;
using System.Linq;

namespace pelvatra.UI.WinDesktop
{
    public class DebugTrace : IMvxTrace, IDebugService
    {
        /// <summary>
        /// The XML configuration must load before GetLogDirectory runs, because that method reads
        /// the path from the configured RollingFileAppender. The detailed-logging flag passed on
        /// comes from the root level that configuration sets.
        /// </summary>
        public DebugTrace()
        {
            // Configure logging framework
            XmlConfigurator.Configure();
            // constant paths need for LoggingMethods
            LoggingMethods.SetLogFileName(Path.Combine(GetLogDirectory(), "odometry.log"));
            LoggingMethods.SetDetailedLogging(IsDebugMode);
        }

        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
            // A null version is looked up again on every call until the info service resolves. An
            // empty one is cached and printed as Unknown.
            if (version == null)
                version = TryGetVersion();
            // The format uses hh with tt, so times print on a 12-hour clock: 14:05 appears as
            // 02:05:... PM.
            Handle(level, string.Format("Version {0} : Time ({1}): {2} : {3}",
                string.IsNullOrEmpty(version) ? "Unknown" : version, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"), level, message()));
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
            if (version == null)
                version = TryGetVersion();
            Handle(level, string.Format("Version {0} : Time ({1}): {2} : {3}",
                string.IsNullOrEmpty(version) ? "Unknown" : version, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"), level, message));
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            try
            {
                if (version == null)
                    version = TryGetVersion();
                // The message is a composite format string, so placeholders that don't match args
                // throw FormatException; for example, "{1}" with one arg. The fallback call has
                // two placeholders and two arguments, so it does not fail the same way again.
                var formattedMessage = string.Format(message, args);
                var formattedMessageWithVersion = string.Format("Version {0} : Time {1}: {2} : {3}",
                    string.IsNullOrEmpty(version) ? "Unknown" : version, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"), level, formattedMessage);
                Handle(level, formattedMessageWithVersion);
            }
            catch (FormatException)
            {
                // trace so we don't blow up in release
                Trace(MvxTraceLevel.Error, tag, "Exception during trace of {0} {1}", level, message);
            }
        }

        void Handle(MvxTraceLevel level, string message)
        {
            LogToFile(level, message);
            if (level == MvxTraceLevel.Error)
            {
                // The isResolvingAnalyticsService flag stops re-entry: if resolving the service
                // itself raises an error trace, the nested call skips resolution instead of
                // recursing. A failed resolution leaves the field null, so the next error tries
                // again.
                if (analyticsService == null && !isResolvingAnalyticsService)
                    analyticsService = ResolveAnalyticsService();
                if (analyticsService != null)
                    analyticsService.TrackException(message, false);
            }
        }

        void LogToFile(MvxTraceLevel level, string message)
        {
            // Levels other than these three are not written to the file.
            switch (level)
            {
                case MvxTraceLevel.Diagnostic:
                    logger.Debug(message);
                    break;
                case MvxTraceLevel.Warning:
                    logger.Warn(message);
                    break;
                case MvxTraceLevel.Error:
                    logger.Error(message);
                    break;
            }
        }

        /// <summary>
        /// Returns null when IApplicationInfoService cannot be resolved, which makes the callers
        /// try again on the next trace.
        /// </summary>
        string TryGetVersion()
        {
            IApplicationInfoService info = null;
            Mvx.TryResolve<IApplicationInfoService>(out info);
            if (info == null)
                return null;
            return info.GetVersion();
        }

        IAnalyticsService ResolveAnalyticsService()
        {
            isResolvingAnalyticsService = true;
            IAnalyticsService result = null;
            Mvx.TryResolve<IAnalyticsService>(out result);
            isResolvingAnalyticsService = false;

            return result;
        }

        public string GetLogDirectory()
        {
            // Requires the loaded configuration to contain a RollingFileAppender. Its File value
            // is the full log path, and only the directory part is returned.
            var fileAppender = logger.Logger.Repository.GetAppenders()
                .OfType<RollingFileAppender>()
                .FirstOrDefault();
            return Path.GetDirectoryName(fileAppender.File);
        }

        public void StopLogging()
        {
            // Resetting clears the repository's appenders until StartLogging reloads the XML
            // configuration. The root level then comes from that configuration again, not from any
            // value set through IsDebugMode.
            logger.Logger.Repository.ResetConfiguration();
        }

        public void StartLogging()
        {
            XmlConfigurator.Configure();
        }

        /// <summary>
        /// Static and shared by all instances; its repository is the one that IsDebugMode edits.
        /// </summary>
        static readonly ILog logger = LogManager.GetLogger(typeof(DebugTrace));
        string version;
        IAnalyticsService analyticsService;
        bool isResolvingAnalyticsService;

        public bool IsDebugMode
        {
            get
            {
                Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
                // True when the root level is Debug or anything lower.
                return hierarchy.Root.Level <= log4net.Core.Level.Debug;
            }
            set
            {
                Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
                // Choosing Warn for false also drops Info entries. The change event lets log4net
                // apply the new level, and LoggingMethods is kept in step.
                hierarchy.Root.Level = value ? log4net.Core.Level.Debug : log4net.Core.Level.Warn;
                hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
                LoggingMethods.SetDetailedLogging(value);
            }
        }
    }
}
