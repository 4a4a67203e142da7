/*
 * Writes formatted trace messages per thread, either to a shared text file or, when the current
 * SynchronizationContext has a registered logger, to that logger. Thread-static state remembers
 * whether the last message on a thread ended with a newline, so several Snap calls can build one
 * line and only its first part gets a header. Enable pushes onto a per-thread stack that turns
 * output on or off, and disposing its result pops it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Solrovia.Utilities
{
    public static class Snapper
    {
        public enum LoggingLevel
        {
            None = 0,
            Debug,
            Info,
            Warning,
            Error
        }

        public delegate void Logger(LoggingLevel level, string message);

        private static readonly object m_snapLock = new object();
        /// <summary>
        /// Loggers are keyed by the SynchronizationContext that was current when SetLogger ran;
        /// Snap reads them without the lock.
        /// </summary>
        private static readonly IDictionary<SynchronizationContext, Logger> m_loggers =
            new ConcurrentDictionary<SynchronizationContext, Logger>();
        /// <summary>
        /// Set on the first file write and reused afterwards, so the process appends to one file.
        /// </summary>
        private static string m_snapFile;
        /// <summary>
        /// Null until this thread first snaps; true means the next message starts a new line and
        /// gets a header.
        /// </summary>
        [ThreadStatic]
        private static bool? m_outputEndOfLine;
        /// <summary>
        /// Per-thread buffer that gathers parts for a logger until one ends with a newline.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder m_builder;

        /// <summary>
        /// Read only when the file name is first built, so set it before the first file write.
        /// </summary>
        public static string Prefix { get; set; }

        public static void SetLogger(Logger logger)
        {
            lock (m_snapLock)
            {
                m_loggers[SynchronizationContext.Current] = logger;
            }
        }

		public static void Snap(LoggingLevel loggingLevel, string format, params object[] parms)
		{
			Snap(Thread.CurrentThread.ManagedThreadId, loggingLevel, format, parms);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		public static void Snap(int threadId, LoggingLevel loggingLevel, string format, params object[] parms)
        {
            // With output disabled nothing happens, not even directory creation.
            if (!isEnabled())
                return;

            // parms go through string.Format, so literal braces in format must be doubled.
            string msg = string.Format(format, parms);

            if (!m_outputEndOfLine.HasValue)
                m_outputEndOfLine = true;

            Logger localLogger;
            if (SynchronizationContext.Current == null || !m_loggers.TryGetValue(SynchronizationContext.Current, out localLogger))
            {
                lock (m_snapLock)
                {
                    // The timestamp is taken inside the lock, so timestamps in the file follow the
                    // order of writes.
                    string timestamp = DateTime.Now.ToString("yyMMdd-HHmmss.fff");
                    FileMode fileMode;
                    // The first write creates the file, truncating any earlier one, and later
                    // writes append.
                    if (m_snapFile == null)
                    {
                        var prefix = string.IsNullOrWhiteSpace(Prefix) ? string.Empty : "-" + Prefix;
                        m_snapFile = "snap-" + DateTime.Now.ToString("yyMMdd-HHmmss") + prefix + "-" +
                            Process.GetCurrentProcess().ProcessName + "-" + Process.GetCurrentProcess().Id + ".txt";
                        m_snapFile = Path.Combine(SNAP_DIR, m_snapFile);

                        // If the app is launching from a network share, then use the entry assembly
                        // folder to write the snap into.
                        Assembly entryAssembly = Assembly.GetEntryAssembly();
                        if (entryAssembly != null)
                        {
                            string appPath = entryAssembly.Location;
                            string appFolder = Path.GetDirectoryName(appPath);
                            if (appFolder == null)
                                appFolder = Path.GetPathRoot(appPath);
                            m_snapFile = Path.Combine(appFolder, m_snapFile);
                        }
                        // The folder is created where the file goes: SNAP_DIR is rooted on Windows
                        // and lies under the entry assembly's folder elsewhere.
                        Directory.CreateDirectory(Path.GetDirectoryName(m_snapFile));
                        
                        fileMode = FileMode.Create;
                    }
                    else
                        fileMode = FileMode.Append;

                    // The file is opened and closed per message; FileShare.Read lets readers open
                    // it meanwhile.
                    var fs = File.Open(m_snapFile, fileMode, FileAccess.Write, FileShare.Read);
                    using (TextWriter tw = new StreamWriter(fs))
                    {
                        // Header: timestamp, thread id padded to two characters in brackets,
                        // level, process tag, then the message.
                        if (m_outputEndOfLine.Value)
                        {
                            msg = timestamp + " [" + threadId.ToString().PadLeft(2) + "] " +
                                  loggingLevel + " " + getProcessTag() + " " + msg;
                        }
                        if (msg.EndsWith("\n"))
                            msg = msg.Substring(0, msg.Length - 1) + "\n";

                        tw.Write(msg);
                    }
                    fs.Close();
                }
            }
            else
            {
                if (m_builder == null)
                    m_builder = new StringBuilder();

                // A new line clears the buffer and starts with a tab-separated thread id:
                // Snap("a") then Snap("b\n") on thread 5 hands the logger "\t[5]\tab" once.
                if (m_outputEndOfLine.Value)
                {
                    msg = "\t[" + threadId.ToString() + "]\t" + msg;
                    m_builder.Clear();
                }

                m_builder.Append(msg);

                if (msg.EndsWith("\n"))
                {
                    string finalMsg = m_builder.ToString().TrimEnd('\n');
                    localLogger(loggingLevel, finalMsg);
                }
            }

            m_outputEndOfLine = msg.EndsWith("\n");
        }

        [ThreadStatic]
        private static Stack<bool> m_enablings;

        private static Stack<bool> Enablings
        {
            get
            {
                return m_enablings ?? (m_enablings = new Stack<bool>());
            }
        }
        
        private const string SNAP_DIR = @"c:\tmp";

        /// <summary>
        /// The stack is thread-static, so dispose the result on the same thread.
        /// </summary>
        public static IDisposable Enable(bool enable)
        {
            Enablings.Push(enable);
            return new DisposableAction(() => Enablings.Pop());
        }

        private static bool isEnabled()
        {
            // Enabled when nothing was pushed; otherwise the innermost Enable, on top of the
            // stack, decides.
            return !Enablings.Any() || Enablings.Peek();
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private static string getCallerClassName()
        {
            // Frame 2 skips this method and its caller; if that is a Snap overload, as when one
            // Snap calls the other, frame 3 is used, and the result is the type name without
            // namespace plus the method name.
            var stackTrace = new StackFrame(2, false);
            MethodBase method = stackTrace.GetMethod();

            // assumption: Snapper.Snap is called directly by the original method
            if (method.Name == "Snap")
            {
                stackTrace = new StackFrame(3, false);
                method = stackTrace.GetMethod();
            }

            string[] typeNameParts = method.DeclaringType.ToString().Split('.');
            return typeNameParts.Last() + "." + method.Name;
        }

        /// <summary>
        /// Maps process names containing known fragments to two-letter tags and otherwise returns
        /// the full process name.
        /// </summary>
        private static string getProcessTag()
        {
            var currentProcessName = Process.GetCurrentProcess().ProcessName;

            if (currentProcessName.Contains("RtuSimulator"))
                return "RS";
            if (currentProcessName.Contains("MessageBus"))
                return "MB";
            // ProtocolWindowsService.exe
            if (currentProcessName.Contains("ProtocolWindowsService"))
                return "PS";
            // ApplicationServer.exe
            if (currentProcessName.Contains("ApplicationServer"))
                return "AS";
            // SiteManager.exe
            if (currentProcessName.Contains("SiteManager"))
                return "SM";

            return currentProcessName;
        }
    }
}
