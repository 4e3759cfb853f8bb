/*
 * Forwards log4net events to one static form, rendering each with the appender's layout and
 * tagging it with a LogType taken from the level name. Events are dropped while no form is set.
 */
using log4net.Appender;
using log4net;

namespace VeldaRio
{
    public class ElvimexLog4netAppender : AppenderSkeleton
    {
        public enum LogType
        {
            Info,
            Warning,
            Error
        }
        /// <summary>
        /// Shared by every appender instance.
        /// </summary>
        public static ILoggingForm m_Form;


        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {
            if(null != m_Form)
            {
                LogType logType = LogType.Info;
                // Only WARN and ERROR get their own type; any other level name, including FATAL,
                // is shown as Info.
                switch(loggingEvent.Level.Name)
                {
                    case "WARN":
                        logType = LogType.Warning;
                        break;
                    case "ERROR":
                        logType = LogType.Error;
                        break;
                }
                string message = RenderLoggingEvent(loggingEvent);
                m_Form.LogMessage(logType, message);
            }
           
        }
    }
}
