using Logger;

namespace SysStartUpHelper
{
    /// <summary>
    /// The one instance of the objects that the program's parts share, such as the error logger.
    /// </summary>
    public class GPLSCommonStructure
    {
        private static readonly GPLSCommonStructure m_objInstance = new GPLSCommonStructure();
        private readonly ExceptionLogger m_objLogger = new ExceptionLogger();

        private GPLSCommonStructure()
        {
        }

        public static GPLSCommonStructure GetInstance()
        {
            return m_objInstance;
        }

        public ExceptionLogger GetLoggerInstance()
        {
            return m_objLogger;
        }
    }
}
