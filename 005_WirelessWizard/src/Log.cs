/*
 * Writes timestamped lines to a WinForms ListBox and, when built with a file name, copies them to
 * a text file. Write prefixes the current time and sends the line to two places. WriteListBox
 * splits it into items of at most LOGTEXT_LENGTH characters, and WriteLogFile appends it whole
 * when a file is open. WriteLog goes to the file only. Error, Warn, ShowException, the timestamp,
 * run, abort and test markers and the separator lines build text and call Write. Writes, Clear and
 * Close_Log_File lock on the instance, so one call's chunks are not interleaved with another
 * thread's.
 */
using System;
using MWCommon;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Drawing;

namespace WirelessWizard
{
    public class Log : GenericLog, SpyTarget
    {
        /// <summary>
        /// Maximum characters per ListBox item; WriteListBox splits longer text across several
        /// consecutive items.
        /// </summary>
        public const int LOGTEXT_LENGTH = 100;

        //
        // members
        //
        private const string DASH_LINE = "----------------------------------------------------------------";
        private const string EQUAL_LINE = "================================================================";

        /// <summary>
        /// Put in front of text by Error and ShowException so error lines stand out in both the
        /// list and the file.
        /// </summary>
        private const string ERROR_PREFIX = "!ERROR ";
        private const string WARN_PREFIX = "?WARNING ";

        private ListBox m_lstLog;
        /// <summary>
        /// Cached item collection of m_lstLog; each Add returns the new item's index, which is then
        /// selected when scroll lock is on.
        /// </summary>
        private ListBox.ObjectCollection m_logItems;
        /// <summary>
        /// When true, each newly added item is selected, keeping the ListBox scrolled to the newest
        /// line; the file constructor turns it on and the list-only one leaves it off.
        /// </summary>
        protected bool m_lockScroll;

        // log files
        private StreamWriter m_streamWriter;

        /// <summary>
        /// Set by BeginRun. EndRun subtracts it from the current time, so calling EndRun without
        /// BeginRun measures from DateTime's default value.
        /// </summary>
        private DateTime m_beginTime;

        //
        // methods
        //

        // constructor
        public Log(ListBox lstLog)
        {
            // List-only log: with no stream writer, WriteLogFile returns at once.
            m_lstLog = lstLog;
            m_logItems = m_lstLog.Items;
            m_lockScroll = false;
            m_streamWriter = null;
        }

        /// <summary>
        /// Creates logFilename, replacing any existing file, with AutoFlush on. If one of the
        /// caught exceptions occurs, its message is shown in a warning box and construction still
        /// completes with no file, so later writes go to the ListBox only.
        /// </summary>
        public Log(ListBox lstLog, string logFilename)
        {
            m_lstLog = lstLog;
            m_logItems = m_lstLog.Items;
            m_lockScroll = true;
            m_streamWriter = null;
            string eText = "";
            try
            {       // try/catch block for System.ArgumentException
                m_streamWriter = File.CreateText(logFilename);
                m_streamWriter.AutoFlush = true;
            }
            catch (System.ArgumentException e)
            {
                eText = e.Message;
                goto INSIDE;
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                eText = e.Message;
                goto INSIDE;
            }
            catch (System.NotSupportedException e)
            {
                eText = e.Message;
                goto INSIDE;
            }
            catch (System.Security.SecurityException e)
            {
                eText = e.Message;
                goto INSIDE;
            }
            catch (System.UnauthorizedAccessException e)
            {
                eText = e.Message;
                goto INSIDE;
            }
            catch (System.IO.IOException e)
            {
                eText = e.Message;
                goto INSIDE;
            }

            // Reached only when no exception was caught; jumps past the warning box so it is shown
            // just for failures.
            goto OUTSIDE;
INSIDE:
            MessageBox.Show("Error opening log file " + logFilename + ": " + eText, "Log File", MessageBoxButtons.OK, MessageBoxIcon.Warning);
OUTSIDE:
            ;


        }

        /// <summary>
        /// Keeps callers from building a Log without a ListBox, which every write method
        /// dereferences.
        /// </summary>
        private Log() { }

        // Clear the list box
        public void Clear()
        {
            // Shares the writers' lock, so clearing cannot interleave with the items of a split
            // write.
            lock (this)
            {
                m_logItems.Clear();
            }
        }

        /// <summary>
        /// Setting true also selects the current last item, jumping to the newest line at once;
        /// setting false leaves the selection where it is.
        /// </summary>
        public bool LockScroll
        {
            get { return m_lockScroll; }
            set
            {
                m_lockScroll = value;
                if (m_lockScroll)
                {
                    if (m_lstLog.Items.Count > 0)
                    { // last item gets index (Count-1)
                        m_lstLog.SelectedIndex = m_lstLog.Items.Count - 1;
                    }
                }
            }
        }

        // Write text to Log ListBox
        public override void Write(string text)
        {
            lock (this)
            {
                // DateTime.Now is read once per target, so the list and file copies each carry
                // their own timestamp.
                WriteListBox(DateTime.Now.ToString() + ": " + text);
                WriteLogFile(DateTime.Now.ToString() + ": " + text);
            }
        }

        // Write text to Log ListBox in a particular color
        public void Write(string text, Color color)
        {
            lock (this)
            {
                // Only the ListBox copy uses the color; the file receives the plain line.
                WriteListBox(DateTime.Now.ToString() + ": " + text, color);
                WriteLogFile(DateTime.Now.ToString() + ": " + text);
            }
        }

        // Write text to the log file only
        public void WriteLog(string text)
        {
            lock (this)
            {
                WriteLogFile(DateTime.Now.ToString() + ": " + text);
            }
        }

        // Write text to Log ListBox with error prefix
        public override void Error(string text)
        {
            // Error lines keep the default color; Warn is the caller that passes a color (red).
            Write(ERROR_PREFIX + text);
        }

        public override void Warn(string text)
        {
            Write(WARN_PREFIX + text, Color.Red);
        }

        // Write exception info, including inner
        // exceptions to Log ListBox
        public void ShowException(Exception ex)
        {
            // Delegates with stack trace output turned off.
            ShowException(ex, false);
        }

        /// <summary>
        /// Writes the type and message of ex, optionally each stack trace line, then recurses into
        /// InnerException until it reaches null. A chain of three nested exceptions therefore
        /// produces three blocks, outermost first.
        /// </summary>
        public void ShowException(Exception ex, bool showStackTrace)
        {
            if (ex == null)
                return;

            Write("!ERROR EXCEPTION: " + ex.GetType().ToString());
            Write("!ERROR   " + ex.Message);

            if (showStackTrace)
            {
                char[] lineFeed = { '\n' };
                string[] traceLine;
                if (ex.StackTrace != null)
                {
                    // Splitting on '\n' alone leaves any '\r' at the end of each piece as part of
                    // the written line.
                    traceLine = ex.StackTrace.Split(lineFeed);
                    foreach (string traceElement in traceLine)
                    {
                        Write(ERROR_PREFIX + traceElement);
                    }
                }

            }
            ShowException(ex.InnerException, showStackTrace);
        }

        // Write Timestamp consisting of date-time in various formats
        // preceded by the given string.
        public void Timestamp(string text)
        {
            // Non-empty text gets a separating space. Timestamp("Start") writes "Start " followed
            // by the long date and the full date-time, while Timestamp() starts directly with the
            // date; Write then adds its own time prefix.
            if (text.Length > 0)
            {
                text += " ";
            }
            DateTime dt = DateTime.Now;
            text = text + dt.ToLongDateString() + " " + dt.ToString();
            Write(text);
        }

        // Write Timestamp consisting of date-time
        public void Timestamp()
        {
            Timestamp("");
        }

        // Write log records that simplify finding the
        // beginning and end of application runs
        public void BeginRun()
        {
            // Stored before the banner is written so EndRun can compute the elapsed time.
            m_beginTime = DateTime.Now;
            BlankLine();
            EqualLine();
            Write("Begin Run  " + m_beginTime.ToString() + "  " + m_beginTime.ToShortDateString());
            EqualLine();
            BlankLine();
        }

        public void EndRun()
        {
            DateTime endTime = DateTime.Now;
            TimeSpan elapsedTime = endTime - m_beginTime;
            string elapsedText = string.Format("    Elapsed:");
            // Days appear only once at least one has passed, and hours, minutes and seconds always
            // get two digits. For example, 1 day 2 h 3 min 4 s gives "Elapsed: 1 day 02:03:04",
            // and 3 days uses "days".
            if (elapsedTime.Days > 0)
            {
                elapsedText += string.Format(" {0} {1}", elapsedTime.Days, (elapsedTime.Days > 1 ? "days" : "day"));
            }
            elapsedText += string.Format(" {0:D2}:{1:D2}:{2:D2}",
                    elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
            EqualLine();
            Write("End Run  " + endTime.ToString() + "  " + endTime.ToShortDateString() + elapsedText);
            EqualLine();
            BlankLine();
        }

        // Write information about an Abort
        public void BeginAbort()
        {
            Write("");
            Write("ABORTING...");
        }

        public void DoneAbort()
        {
            Write("DONE.");
            Write("");
        }

        // Write information about a Test that Begins
        public void BeginTest(string testName)
        {
            DashLine();
            Write(testName + " Begin");
        }

        // Write information about a Test that Ends
        public void EndTest(string testName)
        {
            Write(testName + " End");
            DashLine();
            BlankLine();
        }

        // Write information about the results of a Test
        public void TestPass(string testName)
        {
            Write("* TEST PASSED *");
        }

        public void TestFail(string testName, string errText)
        {
            // Goes through Error, so the line carries the !ERROR prefix.
            Error("TEST FAILED: " + errText);
        }

        // Write separator and blank (empty) lines
        public void DashLine()
        {
            Write(DASH_LINE);
        }

        public void EqualLine()
        {
            Write(EQUAL_LINE);
        }

        /// <summary>
        /// Write still adds the time and ": ", so a blank line shows a bare timestamp in both the
        /// list and the file.
        /// </summary>
        public void BlankLine()
        {
            Write("");
        }

        // Write text to Log ListBox in a particular color
        protected void WriteListBox(string text, Color color)
        {
            string lineText = string.Empty;  // text, expanded to LOGTEXT_LENGTH chars
            Color oldColor = m_lstLog.ForeColor;
            m_lstLog.ForeColor = color;
            int i = text.Length;
            int j = 0;
            // i counts the characters left and j the chunk number. For example, 250 characters
            // give items of 100, 100 and 50 while i goes 250, 150, 50, -50. Empty text adds no
            // item.
            while (i > 0)
            {
                if (i > LOGTEXT_LENGTH)
                    lineText = text.Substring(j * LOGTEXT_LENGTH, LOGTEXT_LENGTH);
                else
                    lineText = text.Substring(j * LOGTEXT_LENGTH, i);
                // Each chunk is stored with a trailing "\n"; its index is selected below when
                // scroll lock is on.
                int index = m_logItems.Add(lineText + "\n");
                if (m_lockScroll)
                {
                    m_lstLog.SelectedIndex = index;
                }
                j++;
                i -= LOGTEXT_LENGTH;
            }
            m_lstLog.ForeColor = oldColor;
        }

        /// <summary>
        /// Same chunking as the colored overload, leaving ForeColor untouched.
        /// </summary>
        protected void WriteListBox(string text)
        {
            string lineText = string.Empty;  // text, expanded to LOGTEXT_LENGTH chars

            int i = text.Length;
            int j = 0;
            while (i > 0)
            {
                if (i > LOGTEXT_LENGTH)
                    lineText = text.Substring(j * LOGTEXT_LENGTH, LOGTEXT_LENGTH);
                else
                    lineText = text.Substring(j * LOGTEXT_LENGTH, i);
                int index = m_logItems.Add(lineText + "\n");
                if (m_lockScroll)
                {
                    m_lstLog.SelectedIndex = index;
                }
                j++;
                i -= LOGTEXT_LENGTH;
            }
        }

        /// <summary>
        /// Returns at once when no file is open. A write failure shows a warning box and is
        /// otherwise absorbed, so logging continues in the ListBox. The writer stays set, so every
        /// later line tries the file again.
        /// </summary>
        protected void WriteLogFile(string text)
        {
            if (m_streamWriter == null)
                return;
            string eText = "";
            try
            {       // try/catch block for System.IO.IOException
                m_streamWriter.WriteLine(text);
                // Flushes after every line so the file holds everything written so far.
                m_streamWriter.Flush();
            }
            catch (System.IO.IOException e)
            {
                eText = e.Message;
                goto INSIDE;
            }
            catch (System.ObjectDisposedException e)
            {
                eText = e.Message;
                goto INSIDE;
            }

            goto OUTSIDE;
INSIDE:
            MessageBox.Show("Error writing to log file: " + eText, "Log File", MessageBoxButtons.OK, MessageBoxIcon.Warning);
OUTSIDE:
            ;

        }

        /// <summary>
        /// Flushes and closes the file, then clears the writer so later writes skip the file. A
        /// second call, or a call on a list-only log, returns at once. It takes the writers' lock
        /// so a line is not cut off mid-write.
        /// </summary>
        public void Close_Log_File()
        {
            lock (this)
            {
                if (m_streamWriter == null)
                    return;
                m_streamWriter.Flush();
                m_streamWriter.Close();
                m_streamWriter = null;
            }
        }
    }

} // end of namespace WirelessWizard
