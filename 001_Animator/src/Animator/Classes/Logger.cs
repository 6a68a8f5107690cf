/*
 * Appends diagnostic entries to a text file for the current month in the program's data directory,
 * and can show a modal message box first. LogError writes a framed block with a timestamp, the
 * program version and culture, the caller's message, the exception and its whole inner-exception
 * chain. LogString writes one timestamped line. Both open the file in append mode on each call,
 * and if writing fails they show the error in a message box instead of throwing.
 */
using Animator.Model;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.Schema;

namespace Animator.Classes
{
    public class Logger
    {
        public Logger()
        {
        }

        public static string LogFile
        {
            get
            {
                // The name changes each month, so a calendar month's entries share one file:
                // Logfile_, then a four-digit year, an underscore and a two-digit month. The
                // invariant culture keeps those digits the same under every system locale.
                // GetDataDir creates the directory if it is missing.
                return Path.Combine(StorageHelper.GetDataDir(), "Logfile_" + DateTime.Today.ToString("yyyy_MM", CultureInfo.InvariantCulture) + ".txt");
            }
        }

        public static void LogError(Exception ex, bool showMessageBox, string userfriendlyMessage = "")
        {
            if (showMessageBox)
            {
                string mbMessage = "";
                // A non-empty friendly message takes priority. With no message and no exception,
                // the box shows empty text.
                if (string.IsNullOrEmpty(userfriendlyMessage) && ex != null)
                    mbMessage = ex.GetType().ToString() + ": " + ex.Message + "\n" + ex.StackTrace;
                else
                    mbMessage = userfriendlyMessage;
                // MessageBox.Show is modal, so the entry is written only after the user closes the
                // box.
                MessageBox.Show(mbMessage, "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine(DateTime.Now.ToString());
                sb.AppendLine(Constants.ProgramNameExact + " v" + Constants.Version + " " + Thread.CurrentThread.CurrentCulture?.ToString());
                sb.AppendLine("----------------------------------------------------");
                sb.AppendLine("UserMsg: " + userfriendlyMessage);
                if (ex != null)
                {
                    sb.AppendLine(ex.GetType().ToString() + ": " + ex.Message);
                    sb.AppendLine(ex.StackTrace);
                }
                // AppendInnerException walks the chain recursively, from the outermost inner
                // exception to the innermost.
                if (ex != null && ex.InnerException != null)
                    AppendInnerException(ex.InnerException, sb);
                sb.AppendLine("----------------------------------------------------");
                sb.AppendLine();
                sb.AppendLine();
                // Append mode keeps earlier entries. The file is opened and closed on every call,
                // so it stays unlocked between entries.
                using (var writer = new StreamWriter(LogFile, true, Encoding.UTF8))
                {
                    writer.Write(sb.ToString());
                    writer.Close();
                }
            }
            catch (Exception ex2)
            {
                MessageBox.Show(ex2.GetType().ToString() + ": " + ex2.Message, "Exception");
            }
        }

        private static void AppendInnerException(Exception innerException, StringBuilder sb)
        {
            if (innerException != null)
            {
                sb.AppendLine();
                sb.AppendLine("InnerException: ");
                sb.AppendLine(innerException.GetType().ToString() + ": " + innerException.Message);
                sb.AppendLine(innerException.StackTrace);

                if (innerException.InnerException != null)
                    AppendInnerException(innerException.InnerException, sb);
            }
        }

        public static void LogString(string str)
        {
            LogString(str, false);
        }
        
        public static void LogString(string str, bool showMessageBox)
        {
            if (showMessageBox)
            {
                MessageBox.Show(str, Constants.ProgramNameExact, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            try
            {
                StringBuilder sb = new StringBuilder();
                // Unlike LogError, this adds no blank lines or separators: each call writes the
                // current timestamp, " - " and the text on a single line.
                sb.AppendLine(DateTime.Now.ToString() + " - " + str);
                using (var writer = new StreamWriter(LogFile, true, Encoding.UTF8))
                {
                    writer.Write(sb.ToString());
                    writer.Close();
                }
            }
            catch (Exception ex2)
            {
                MessageBox.Show(ex2.Message, "Fehler");
            }
        }
    }
}
