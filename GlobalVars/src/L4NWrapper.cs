/*
 * Static logging front over NLog that adds per-thread context names to each message.
 * CreateThreadLogContext pushes a named LogContext onto the calling thread's stack and returns it
 * as an IDisposable; disposing it removes the context again. Debug, Error and Info each rebuild
 * the file configuration from LogFilePath. They then join the thread's context names and the
 * message with " --- ", apply any format arguments and write at their level. LogFilePath is shared
 * by all callers, and Log sets it before each write.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace GlobalVars
{
    public static class L4NWrapper
    {
		/// <summary>
		/// Disposing takes the context off its thread's context stack, wherever it stands there.
		/// </summary>
		private class LogContext: IDisposable
		{
			/// <summary>
			/// Raised once, by the first Dispose or by the finalizer. The handler added in
			/// CreateThreadLogContext removes the context from its stack.
			/// </summary>
			public event EventHandler dispo;
			public string ctxName = string.Empty;

			public LogContext(string arg)
			{
				ctxName = arg;
			}
			/// <summary>
			/// Set after the first run, so a repeated Dispose raises nothing.
			/// </summary>
			private bool disposed = false;


			protected virtual void Dispose(bool disposing)
			{
				if (!disposed)
				{
					if (disposing)
					{

					}
					if (dispo != null)
					{
						dispo(this, EventArgs.Empty);
					}

					disposed = true;
				}
			}

			public void Dispose()
			{
				Dispose(true);
				// The finalizer would only call Dispose(false) again, so it is skipped after an
				// explicit Dispose.
				GC.SuppressFinalize(this);
			}

			~LogContext()
			{
				Dispose(false);
			}
		}

		private const string delimString = " --- ";
		/// <summary>
		/// Each thread has its own stack, so contexts from different threads do not mix in the
		/// same prefix.
		/// </summary>
		private static readonly ThreadLocal<Stack<LogContext>> logCtx = new ThreadLocal<Stack<LogContext>>(() => new Stack<LogContext>());
		

        public static string LogFilePath = string.Empty;

		public static IDisposable CreateThreadLogContext(string ctxString)
		{
			LogContext _ctx = new LogContext(ctxString);
			// The handler captures this thread's stack, so it edits that stack even when Dispose
			// runs on another thread. Enumeration goes top to bottom, so Reverse followed by Push
			// restores the order: with A, B, C pushed, disposing B leaves A with C on top.
			Stack<LogContext> ctxStack = logCtx.Value;
			// Removes the context being disposed, also when it is not the top entry.
			_ctx.dispo += (sender, e) => { var rest = ctxStack.Where(c => c != sender).Reverse().ToList(); ctxStack.Clear(); rest.ForEach(ctxStack.Push); };
			ctxStack.Push(_ctx);
			// Peek returns the context pushed just above.
			return ctxStack.Peek();
		}

		private static NLog.Logger L4NLogg;

        /// <summary>
        /// A new configuration is built and installed on every log call, so a LogFilePath changed
        /// between calls applies to the next message. The file name is the folder plus the current
        /// date as yyyy-MM-dd.log.
        /// </summary>
        private static void InitLogger()
        {
            NLog.Config.LoggingConfiguration loggingConfiguration = new NLog.Config.LoggingConfiguration();
            NLog.Targets.FileTarget fileTarget = new NLog.Targets.FileTarget
            {
                FileName = $"{(LogFilePath == string.Empty ? $@"{Paths.GetAssemblyPath()}\Logs" : LogFilePath)}\\{DateTime.Now:yyyy-MM-dd}.log",
                Layout = "${longdate} ${machinename} Típus:${level} ProcessId:[${processid}] ThreadId:[${threadid}] Üzenet:${message} ${exception:format=ToString}",
                AutoFlush = true,
                CreateDirs = true,
                ArchiveEvery = NLog.Targets.FileArchivePeriod.Day,
                ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Rolling,
                ReplaceFileContentsOnEachWrite = false,
                ConcurrentWrites = true,
                KeepFileOpen = true,
                OpenFileCacheTimeout = 30
            };
            loggingConfiguration.AddTarget("logtarget", fileTarget);
            // Pattern * with minimum level Trace sends every level from every logger to the file.
            NLog.Config.LoggingRule loggingRule = new NLog.Config.LoggingRule("*", NLog.LogLevel.Trace, fileTarget);
            loggingConfiguration.LoggingRules.Add(loggingRule);
            NLog.LogManager.Configuration = loggingConfiguration;

			NLog.LogManager.ThrowConfigExceptions = true;
			// With these set, NLog failures reach the caller as exceptions.
			NLog.LogManager.ThrowExceptions = true;

          
        }

		public static void Debug(object arg, params object[] argList)
		{
			InitLogger();
			L4NLogg = NLog.LogManager.GetCurrentClassLogger();
			string tmp = string.Empty;
			if (logCtx.Value.Any())
			{
				// Names are joined outermost first: contexts "Import" then "Row" with message "x"
				// give "Import --- Row --- x".
				var tkn = string.Join(delimString, logCtx.Value.Select(o => o.ctxName).Reverse().ToArray());
				// With arguments, the whole joined text is the format string. Without them, the
				// text is written as is and braces stay literal.
				tmp = argList.Any() ? string.Format(tkn + delimString + arg, argList) : tkn + delimString + arg;
			}
			else
			{
				// Without a context a non-string arg, e.g. an exception, is logged as its text.
				tmp = argList.Any() ? string.Format(arg?.ToString(), argList) : arg?.ToString();
			}

			L4NLogg.Debug(tmp);
		}
		/// <summary>
		/// Same steps as Debug, written at Error level.
		/// </summary>
		public static void Error(object arg, params object[] argList)
		{
			InitLogger();
			L4NLogg = NLog.LogManager.GetCurrentClassLogger();
			string tmp = string.Empty;
			if (logCtx.Value.Any())
			{
				var tkn = string.Join(delimString, logCtx.Value.Select(o => o.ctxName).Reverse().ToArray());
				tmp = argList.Any() ? string.Format(tkn + delimString + arg, argList) : tkn + delimString + arg;
			}
			else
			{
				tmp = argList.Any() ? string.Format(arg?.ToString(), argList) : arg?.ToString();
			}

			L4NLogg.Error(tmp);
		}
		public static void Info(object arg, params object[] argList)
		{
			InitLogger();
			L4NLogg = NLog.LogManager.GetCurrentClassLogger();
			string tmp = string.Empty;
			if (logCtx.Value.Any())
			{
				var tkn = string.Join(delimString, logCtx.Value.Select(o => o.ctxName).Reverse().ToArray());
				tmp = argList.Any() ? string.Format(tkn + delimString + arg, argList) : tkn + delimString + arg;
			}
			else
			{
				tmp = argList.Any() ? string.Format(arg?.ToString(), argList) : arg?.ToString();
			}

			L4NLogg.Info(tmp);
		}

    }
}
