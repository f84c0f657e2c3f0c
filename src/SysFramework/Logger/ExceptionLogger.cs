using System;
using log4net;

namespace Logger
{
    /// <summary>
    /// Writes error lines through log4net, so they land in the program's log beside those of the
    /// licensing classes.
    /// </summary>
    public class ExceptionLogger
    {
        private static readonly ILog m_objLogFile = LogManager.GetLogger("Exception Logger");

        public void LogError(string p_strClassName, string p_strMethodName, string p_strMessage)
        {
            m_objLogFile.Error(p_strClassName + "->" + p_strMethodName + " ==> " + p_strMessage);
        }

        public void LogError(string p_strClassName, string p_strMethodName, Exception p_objException)
        {
            m_objLogFile.Error(p_strClassName + "->" + p_strMethodName, p_objException);
        }
    }
}
