/*
 * A static message sink adds a prefix to trace, warning, error and dump text and passes it to one
 * shared SpyTarget. Until SetTarget is called the target is null, and every call returns without
 * output. SetTarget also switches all four kinds on, because the flags start out false.
 */
using System.Windows.Forms;

namespace WirelessWizard
{
    public class Spy
    {

        public static void SetTarget(SpyTarget target)
        {
            m_target = target;
            // NumFormats is the number of real kinds, so the loop enables exactly Trace, Warn,
            // Error and Dump.
            for (int i = 0; i < (int)Format.NumFormats; i++)
                m_show[i] = true;
        }

        public static void Trace(string text)
        {
            if (m_target == null || (!m_show[(int)Format.Trace]))
                return;
            m_target.Write(TRACE_PREFIX + text);
        }

        public static void Warn(string text)
        {
            if (m_target == null || (!m_show[(int)Format.Warn]))
                return;
            m_target.Write(WARN_PREFIX + text);
        }

        public static void Error(string text)
        {
            if (m_target == null || (!m_show[(int)Format.Error]))
                return;
            m_target.Write(ERROR_PREFIX + text);
        }

        public static void Dump(string text)
        {
            if (m_target == null || (!m_show[(int)Format.Dump]))
                return;
            m_target.Write(DUMP_PREFIX + text);
        }

        public void Show(Format format, bool show)
        {
            m_show[(int)format] = show;
        }

        public bool IsShown(Format format)
        {
            return m_show[(int)format];
        }

        private Spy() { }

        public enum Format { Trace, Warn, Error, Dump, NumFormats };

        protected static SpyTarget m_target = null;
        /// <summary>
        /// Indexed by the Format value; entries default to false until SetTarget sets them.
        /// </summary>
        static bool[] m_show = new bool[(int)Format.NumFormats];

        private static string TRACE_PREFIX = "";
        /// <summary>
        /// The prefix marks each message's kind in the output; trace lines carry none.
        /// </summary>
        private static string WARN_PREFIX = "? ";
        private static string ERROR_PREFIX = "! ";
        private static string DUMP_PREFIX = "# ";
    }
}
