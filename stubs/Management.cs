// Stand-in for System.Management (WMI), whose real package throws PlatformNotSupportedException on
// Linux. It connects to this machine only and answers "SELECT * FROM Win32_Service [WHERE Prop LIKE
// 'pattern' [OR ...]]" from the tab-separated file named by WMI_SERVICES: a header line with the
// property names, then one service a line, an empty column being a property with no value.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum ManagementStatus
    {
        NotFound,
        InvalidNamespace,
        InvalidClass,
        InvalidQuery,
        LocalCredentials
    }

    public class ManagementException : Exception
    {
        private ManagementStatus m_eErrorCode;

        internal ManagementException(ManagementStatus eErrorCode, string strMessage) : base(strMessage)
        {
            m_eErrorCode = eErrorCode;
        }

        public ManagementStatus ErrorCode
        {
            get { return m_eErrorCode; }
        }
    }

    public class ConnectionOptions
    {
        private string m_strUsername;
        private string m_strPassword;

        public string Username
        {
            get { return m_strUsername; }
            set { m_strUsername = value; }
        }

        public string Password
        {
            get { return m_strPassword; }
            set { m_strPassword = value; }
        }
    }

    public class ManagementScope
    {
        private string m_strPath;
        private ConnectionOptions m_theOptions;

        public ManagementScope() : this(@"\\.\root\cimv2", new ConnectionOptions())
        {
        }

        public ManagementScope(string strPath, ConnectionOptions theOptions)
        {
            m_strPath = strPath;
            m_theOptions = theOptions;
        }

        public void Connect()
        {
            Match m = Regex.Match(m_strPath, @"^\\\\([^\\]+)\\root\\cimv2$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new ManagementException(ManagementStatus.InvalidNamespace, "Invalid namespace ");
            if (!PerformanceCounter.IsLocalMachine(m.Groups[1].Value))
                throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)",
                    unchecked((int)0x800706BA));
            if (!string.IsNullOrEmpty(m_theOptions.Username))
                throw new ManagementException(ManagementStatus.LocalCredentials, "User credentials cannot be used for local connections ");
        }
    }

    public class ObjectQuery
    {
        private string m_strQuery;

        public ObjectQuery(string strQuery)
        {
            m_strQuery = strQuery;
        }

        internal string QueryString
        {
            get { return m_strQuery; }
        }
    }

    public class ManagementObject
    {
        private Dictionary<string, string> m_dictProperties;

        internal ManagementObject(Dictionary<string, string> dictProperties)
        {
            m_dictProperties = dictProperties;
        }

        public object this[string strName]
        {
            get
            {
                string strValue;
                if (!m_dictProperties.TryGetValue(strName, out strValue))
                    throw new ManagementException(ManagementStatus.NotFound, "Not found ");
                // Every value comes back as a string or null here, whereas System.Management
                // returns each property in its CIM type, such as a bool or an unsigned integer.
                return strValue;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> m_listObjects;

        internal ManagementObjectCollection(List<ManagementObject> listObjects)
        {
            m_listObjects = listObjects;
        }

        public IEnumerator GetEnumerator()
        {
            return m_listObjects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private ManagementScope m_theScope;
        private ObjectQuery m_theQuery;

        public ManagementObjectSearcher(ManagementScope theScope, ObjectQuery theQuery)
        {
            m_theScope = theScope;
            m_theQuery = theQuery;
        }

        public ManagementObjectCollection Get()
        {
            m_theScope.Connect();
            Match m = Regex.Match(m_theQuery.QueryString, @"^\s*SELECT\s+\*\s+FROM\s+(?<class>\w+)(\s+WHERE" +
                @"\s+(?<prop>\w+)\s+LIKE\s+'(?<pattern>[^']*)'(\s+OR\s+(?<prop>\w+)\s+LIKE\s+'(?<pattern>[^']*)')*)?\s*$",
                RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid query ");
            if (!string.Equals(m.Groups["class"].Value, "Win32_Service", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException(ManagementStatus.InvalidClass, "Invalid class ");

            // LIKE's % matches any run of characters; WQL compares without case.
            CaptureCollection theProperties = m.Groups["prop"].Captures;
            // Only % is a wildcard here. WQL's LIKE also takes _ as any one character and [...] as
            // a set of characters, which this stub escapes and matches literally.
            List<Regex> listPatterns = new List<Regex>();
            foreach (Capture thePattern in m.Groups["pattern"].Captures)
                listPatterns.Add(new Regex("^" + Regex.Escape(thePattern.Value).Replace("%", ".*") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline));

            List<ManagementObject> listObjects = new List<ManagementObject>();
            string strFile = Environment.GetEnvironmentVariable("WMI_SERVICES");
            // Without WMI_SERVICES the query finds no services at all, whereas real WMI lists the
            // services installed on the machine.
            if (string.IsNullOrEmpty(strFile))
                return new ManagementObjectCollection(listObjects);

            string[] aLines = File.ReadAllLines(strFile);
            string[] aNames = aLines[0].Split('\t');
            for (int iLine = 1; iLine < aLines.Length; iLine++)
            {
                if (aLines[iLine] == "")
                    continue;
                string[] aValues = aLines[iLine].Split('\t');
                Dictionary<string, string> dictProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < aNames.Length; i++)
                    dictProperties[aNames[i]] = i < aValues.Length && aValues[i] != "" ? aValues[i] : null;

                ManagementObject theObject = new ManagementObject(dictProperties);
                bool bMatch = theProperties.Count == 0;
                for (int i = 0; i < theProperties.Count && !bMatch; i++)
                {
                    string strValue = (string)theObject[theProperties[i].Value];
                    bMatch = strValue != null && listPatterns[i].IsMatch(strValue);
                }
                if (bMatch)
                    listObjects.Add(theObject);
            }
            return new ManagementObjectCollection(listObjects);
        }
    }
}
