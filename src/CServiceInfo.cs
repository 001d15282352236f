/*
 * Holds one service's details as plain string properties, with no validation or logic.
 * CWMIInterface creates one per row of its Win32_Service query and fills every property except
 * ServicePath. A property that is never assigned stays null. The WMI loop sets ServiceCaption and
 * ServiceDescription to an empty string when the source value is missing.
 */
namespace NSPerformanceCounterInterface
{
    public class CServiceInfo
    {
        private string m_strName;
        private string m_strPath;
        private string m_strCaption;
        private string m_strDescription;
        private string m_strStartMode;
        private string m_strState;

        public string ServiceName
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }

        public string ServicePath
        {
            get
            {
                return m_strPath;
            }
            set
            {
                m_strPath = value;
            }
        }

        public string ServiceCaption
        {
            get
            {
                return m_strCaption;
            }
            set
            {
                m_strCaption = value;
            }
        }

        public string ServiceDescription
        {
            get
            {
                return m_strDescription;
            }
            set
            {
                m_strDescription = value;
            }
        }

        /// <summary>
        /// Holds the StartMode text exactly as WMI returns it, without parsing it.
        /// </summary>
        public string ServiceStartMode
        {
            get
            {
                return m_strStartMode;
            }
            set
            {
                m_strStartMode = value;
            }
        }

        public string ServiceState
        {
            get
            {
                return m_strState;
            }
            set
            {
                m_strState = value;
            }
        }
    }
}
