/*
 * Sends MvvmCross trace output to NLog and keeps the LoggingMethods log in step with it. Every
 * message goes through HandleMessage under one lock. The first time IApplicationInfoService
 * resolves, the logger is renamed with the app version. Error messages are also forwarded to the
 * analytics service. The log directory comes from the first NLog target, cast to FileTarget.
 * SetLogDirectory rewrites that target's paths and the odometry log path. IsDebugMode switches
 * Trace level on the first logging rule and the advanced logs together.
 */
using System;
using MvvmCross.Platform.Platform;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Analytics;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using System.Collections.Concurrent;
using NLog;
using static pelvatra.Core.SharedLibrary;
using NLog.Targets;
using NLog.Layouts;
using MvvmCross.Core.ViewModels;
using System.IO;

namespace pelvatra.Core
{
    public class DebugTrace : IMvxTrace, IDebugService
    {
        /// <summary>
        /// Swapped for a version-named logger in TryGetAppVersion; until then, messages go to the
        /// "ver:unknown" logger.
        /// </summary>
        private Logger logger;
        private string logsDirectory = string.Empty;
        private object loggerMutex = new object();

        /// <summary>
        /// Stays null until the version lookup succeeds, so each message retries it.
        /// </summary>
        private string appVersion = null;
        private IAnalyticsService analyticsService;

        public DebugTrace()
        {
            logger = LogManager.GetLogger("pelvaTra-ver:unknown");

            var nLogDir = GetNLogDirectory();
            if (!string.IsNullOrWhiteSpace(nLogDir))
            {
                // GetNLogDirectory returns empty on any failure, and in that case the directory is
                // left unset.
                SetLogDirectory(nLogDir);
            }

            // Starts advanced logs in step with whether NLog's first rule already allows Trace.
            LoggingMethods.SetAdvancedLogs(IsDebugMode);
        }

        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
            // The delegate is evaluated whatever the level, even if NLog then filters the message
            // out.
            HandleMessage(level, message());
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
            HandleMessage(level, message);
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            try
            {
                HandleMessage(level, string.Format(message, args));
            }
            catch (FormatException)
            {
                // This fallback passes level and message as arguments to a valid format string, so
                // the retry cannot throw FormatException again.
                Trace(MvxTraceLevel.Error, tag,
                    "Exception during trace of {0} {1}", level, message);
            }
        }

        public string GetLogDirectory()
        {
            return logsDirectory;
        }

        public void SetLogDirectory(string dir)
        {
            logsDirectory = dir;
            try
            {
                // ${shortdate} is an NLog layout renderer, so the file name gets a new date part
                // each day; the archive name uses the same pattern.
                string logFilePath = Path.Combine(logsDirectory, "log_${shortdate}.txt");
                // The cast throws if there is no configuration or the first target is not a
                // FileTarget. The catch only logs, and logsDirectory keeps the new value anyway.
                var logTarget = (FileTarget)LogManager.Configuration.AllTargets[0];
                logTarget.FileName = logFilePath;
                logTarget.ArchiveFileName = logFilePath;
            }
            catch (Exception ex)
            {
                Mvx.Error("Unable to set logs file: {0}", ex);
            }

            try
            {	
				LoggingMethods.SetLoggingFile(Path.Combine(logsDirectory, "odometry.log"));
            }
            catch (Exception ex)
            {
                Mvx.Error("Unable to set native logs file: {0}", ex);
            }
        }

        public void StopLogging()
        {
            // NLog counts DisableLogging calls, so each StopLogging needs a matching StartLogging
            // before logging resumes.
            LogManager.DisableLogging();
			LoggingMethods.FlushLogFile();
        }

        public void StartLogging()
        {
            LogManager.EnableLogging();
        }

        public bool IsDebugMode
        {
            get
            {
                return LogManager.Configuration != null
                    && LogManager.Configuration.LoggingRules != null
                    && LogManager.Configuration.LoggingRules.Count > 0
                    && LogManager.Configuration.LoggingRules[0]
                        .IsLoggingEnabledForLevel(LogLevel.Trace);
            }
            set
            {
                if (LogManager.Configuration != null
                    && LogManager.Configuration.LoggingRules != null
                    && LogManager.Configuration.LoggingRules.Count > 0)
                {
                    // With no rules configured, only the advanced-logs setting below changes.
                    if (value)
                    {
                        LogManager.Configuration.LoggingRules[0]
                            .EnableLoggingForLevel(LogLevel.Trace);
                    }
                    else
                    {
                        LogManager.Configuration.LoggingRules[0]
                            .DisableLoggingForLevel(LogLevel.Trace);
                    }
                    // Loggers that already exist keep their old level filters until they are
                    // reconfigured.
                    LogManager.ReconfigExistingLoggers();
                }

                LoggingMethods.SetAdvancedLogs(value);
            }
        }

        private LogLevel MvxToNLogLevel(MvxTraceLevel level)
        {
            // Diagnostic maps to Trace, so it is written only in debug mode; any level not listed
            // here logs as Info.
            switch (level)
            {
                case MvxTraceLevel.Diagnostic:
                    return LogLevel.Trace;
                case MvxTraceLevel.Warning:
                    return LogLevel.Warn;
                case MvxTraceLevel.Error:
                    return LogLevel.Error;
                default:
                    return LogLevel.Info;
            }
        }

        private void HandleMessage(MvxTraceLevel level, string message)
        {
            lock(loggerMutex)
            {
                if (appVersion == null)
                {
                    TryGetAppVersion();
                }

                logger.Log(MvxToNLogLevel(level), message);

                if (level == MvxTraceLevel.Error)
                {
                    if (analyticsService == null)
                    {
                        // Resolved on the first Error and retried on later Errors until the
                        // service is registered.
                        Mvx.TryResolve(out analyticsService);
                    }
                    if (analyticsService != null)
                    {
                        // Drops the first word. For example, "Tag failed badly" becomes " failed
                        // badly", keeping the leading space. A message with no space, or one
                        // starting with a space, is sent whole.
                        var tagEndPos = message.IndexOf(' ');
                        if (tagEndPos > 0)
                        {
                            message = message.Substring(tagEndPos);
                        }
                        analyticsService.TrackException(message, false);
                    }
                }
            }
        }

        private void TryGetAppVersion()
        {
            IApplicationInfoService service = null;
            Mvx.TryResolve(out service);
            if (service != null)
            {
                appVersion = service.GetVersion();
                logger = LogManager.GetLogger(string.Format(
                    "pelvaTra-ver:{0}", appVersion));
            }
        }

        public string GetNLogDirectory()
        {
            try
            {
                if (LogManager.Configuration != null
                    && LogManager.Configuration.AllTargets != null
                    && LogManager.Configuration.AllTargets.Count > 0)
                {
                    var logTarget = (FileTarget)LogManager.Configuration.AllTargets[0];
                    // Rendering with a current timestamp resolves layout renderers such as
                    // ${shortdate}, giving a concrete path to take the directory from.
                    var info = new LogEventInfo() { TimeStamp = DateTime.Now };
                    return Path.GetDirectoryName(logTarget.FileName.Render(info));
                }
                else
                {
                    Mvx.Error("Unable to get nlog directory - there is no targets");
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Mvx.Trace("Exception during getting nlog directory: {0}", ex);
                return string.Empty;
            }
        }
    }
}
