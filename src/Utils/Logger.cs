/*
 * Appends text entries to a per-day log file under the application's Log folder, creating the
 * folder when first constructed. Overloads differ in whether the caller supplies the timestamp, a
 * source type and an exception; every entry starts with a timestamp, a type name and the message.
 * Every write is wrapped in an empty catch, so a logging failure never reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace NorsaRia.Utils
{
    class Logger
    {
        /// <summary>
        /// Full file path, fixed once in the constructor.
        /// </summary>
        private string logPath = string.Empty;

        public Logger()
        {
            // The date is taken at construction, so an instance kept alive past midnight keeps
            // writing to the file named for its creation day.
            logPath = Program.ApplicationPath + "\\Log\\" + DateTime.Now.ToString("dd.MM.yyyy") + ".txt";
            if(!Directory.Exists(Path.GetDirectoryName(logPath)))
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
        }

        /// <summary>
        /// Uses the caller's timestamp; the exception must be non-null, otherwise building the text
        /// throws and the empty catch drops the whole entry.
        /// </summary>
        public void WriteMessage(DateTime inTime, Type inType, string inMessage, Exception inException)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // The format gives seven fractional-second digits, the full tick resolution of
                // DateTime.
                sb.AppendLine(inTime.ToString("dd.MM.yyyy HH:mm:ss:fffffff") + " - " + inType.Name + " - " + inMessage);
                sb.AppendLine("Error message: " + inException.Message);
                sb.AppendLine("Stack trace: " + inException.StackTrace);
                sb.AppendLine("Source: " + inException.Source);

                File.AppendAllText(logPath, sb.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Richest overload: stamps the current time and, beyond message, stack trace and source,
        /// adds one level of inner exception and the declaring type of the throwing method.
        /// </summary>
        public void WriteMessage(Type inType, string inMessage, Exception inException)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fffffff") + " - " + inType.Name + " - " + inMessage);
                sb.AppendLine("Error message: " + (inException.Message ?? String.Empty));
                sb.AppendLine("Stack trace: " + inException.StackTrace);
                sb.AppendLine("Source: " + inException.Source);

                // Only the immediate inner exception is written; deeper nested ones are not
                // walked.
                if (inException.InnerException != null)
                {
                    sb.AppendLine(inException.InnerException.Message);
                    sb.AppendLine("Inner stack trace:" + inException.InnerException.StackTrace);
                }

                // TargetSite and its DeclaringType can each be null, for example for dynamic
                // methods, so both are checked before FullName is read.
                if (inException.TargetSite != null)
                    if (inException.TargetSite.DeclaringType != null)
                        sb.AppendLine("DeclaringType:" + inException.TargetSite.DeclaringType.FullName);

                File.AppendAllText(logPath, sb.ToString());
            }
            catch
            {
            }
        }

        public void WriteMessage(DateTime inTime, Type inType, string inMessage)
        {
            try
            {
                // A literal CRLF ends the line here, while the exception overloads use AppendLine
                // and so Environment.NewLine.
                string line = inTime.ToString("dd.MM.yyyy HH:mm:ss:fffffff") + " - " + inType.Name + " - " + inMessage + "\r\n";
                File.AppendAllText(logPath, line);
            }
            catch
            {
            }
        }
        
        public void WriteMessage(Type inType, string inMessage)
        {
            try
            {
                string line = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fffffff") + " - " + inType.Name + " - " + inMessage + "\r\n";
                File.AppendAllText(logPath, line);
            }
            catch
            {
            }
        }

        /// <summary>
        /// With no type supplied, entries are tagged with the Program class name as their source.
        /// </summary>
        public void WriteMessage(string inMessage)
        {
            try
            {
                string line = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fffffff") + " - " + typeof(Program).Name + " - " + inMessage + "\r\n";
                File.AppendAllText(logPath, line);
            }
            catch
            {
            }
        }
    }
}
