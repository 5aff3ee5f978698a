/*
 * Collects timestamped log entries in memory. Each Add overload funnels into the plain-message
 * Add, and ToString returns everything gathered so far. If building an entry fails, the error is
 * written into the same buffer instead of being thrown.
 */
using System;
using System.Text;

namespace MistralAktualizator
{
    public class Log
    {
        private readonly StringBuilder _s;

        public Log()
        {
            _s = new StringBuilder();
        }

        /// <summary>
        /// Each entry is a blank line, then a "CZAS:" line with the local time to the second, then
        /// the message.
        /// </summary>
        public void Add(string message)
        {
            _s.AppendLine();
            _s.AppendLine("CZAS: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            _s.AppendLine(message);
        }

        /// <summary>
        /// A malformed format string or too few args is caught and recorded, without a timestamp,
        /// instead of reaching the caller.
        /// </summary>
        public void Add(string format, params object[] args)
        {
            try
            {
                Add(string.Format(format, args));
            }
            catch (Exception ex)
            {
                _s.AppendLine("Błąd logu2: " + ex.Message);
                _s.AppendLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// A null ex throws inside the try, so only the log error is recorded and message is not
        /// added.
        /// </summary>
        public void Add(Exception ex, string message)
        {
            try
            {
                string msg = message;
                msg += "\r\nWYJĄTEK: " + ex.Message;
                msg += "\r\n" + ex.StackTrace;
                Add(msg);                
            }
            catch (Exception ex2)
            {
                _s.AppendLine("Błąd logu3: " + ex2.Message);
                _s.AppendLine(ex2.StackTrace);
            }
        }

        public override string ToString()
        {
            return _s.ToString();
        }
    }
}
