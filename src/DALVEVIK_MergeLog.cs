/*
 * Optional log of merge steps. When IsNeedLog is set before BeginLog, messages go to one file
 * flushed after each line; otherwise Log does nothing. All state is static, so one writer serves
 * the process, and file errors are swallowed so logging never stops the merge.
 */
using System;
using System.IO;

namespace DalbeVel
{
    public class DALVEVIK_MergeLog
    {
        public static bool IsNeedLog { get; set; }
        
        private static StreamWriter m_logWriter;

        public static void BeginLog(string logPath)
        {
            if (!IsNeedLog)
            {
                m_logWriter = null;
                return;
            }
            try
            {
                if (File.Exists(logPath))
                {
                    var f = new FileInfo(logPath);
                    if (f.IsReadOnly)
                    {
                        f.IsReadOnly = false;
                    }
                }
                // Overwrites any existing log; the read-only flag is cleared first so opening it
                // does not fail.
                m_logWriter = new StreamWriter(logPath);
                m_logWriter.AutoFlush = true;
            }
            catch (Exception)
            {
                m_logWriter = null;
            }
        }

        public static void Log(string log)
        {
            try
            {
                if (m_logWriter != null)
                {
                    m_logWriter.WriteLine(log);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void EndLog()
        {
            try
            {
                if (m_logWriter != null)
                {
                    m_logWriter.Close();
                    m_logWriter.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
