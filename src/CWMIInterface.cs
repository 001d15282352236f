/*
 * Lists SQL-related Windows services on a computer through WMI, and can open an authenticated net
 * use session to that computer's admin share. GetServicesStatus connects to root\CIMV2 with the
 * given credentials, runs one Win32_Service query and appends a CServiceInfo per result to
 * ServiceInfoList. If WMI refuses the credentials because the target is the local machine, it
 * reruns the same query on a default local scope. Errors are not thrown; their message text goes
 * to ServiceErrorMsg. EnableCredentials builds its net.exe command line with QuoteArgument, so
 * values containing spaces or quotes arrive as single arguments.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Management;
using System.Diagnostics;

namespace NSPerformanceCounterInterface
{
    public class CWMIInterface
    {
        /// <summary>
        /// The list is never cleared, so each call to GetServicesStatus appends to earlier results,
        /// and a second call lists every service twice.
        /// </summary>
        List<CServiceInfo> m_listServiceInfo = new List<CServiceInfo>();

        public List<CServiceInfo> ServiceInfoList
        {
            get
            {
                return m_listServiceInfo;
            }
        }

        /// <summary>
        /// Only the catch blocks of GetServicesStatus set this, and nothing resets it, so a later
        /// successful call leaves an older message in place.
        /// </summary>
        private string m_strError = "";

        public string ServiceErrorMsg
        {
            get
            {
                return m_strError;
            }
            set
            {
                m_strError = value;
            }
        }

        public void GetServicesStatus(string strComputerName, 
            string strUserName, string strPassword)
        {
            try
            {
                ConnectionOptions theConnection = new ConnectionOptions();
                theConnection.Username = strUserName;
                theConnection.Password = strPassword;

                // For a computer named SRV1 this gives \\SRV1\root\CIMV2.
                string strConnScope = @"\\" + strComputerName + @"\root\CIMV2";
                ManagementScope theScope = new ManagementScope(strConnScope, theConnection);
                // A bad host or bad credentials throw here, before any rows are added.
                theScope.Connect();

                // LIKE with % matches anywhere in the text, so a Name such as MSSQLSERVER matches
                // the first clause.
                ObjectQuery theQuery = new ObjectQuery("SELECT * FROM Win32_Service WHERE Name LIKE '%SQL%' OR DisplayName LIKE '%SQL Server%'");
                ManagementObjectSearcher theSearcher = new ManagementObjectSearcher(theScope, theQuery);
                foreach (ManagementObject theService in theSearcher.Get())
                {
                    // Name, StartMode and State are converted without a null check, while
                    // DisplayName and Description fall back to an empty string.
                    string strName = theService["Name"].ToString();
                    string strCaption = "";
                    object obj = theService["DisplayName"];
                    if (obj != null)
                    {
                        strCaption = obj.ToString();
                    }

                    string strDescription = "";
                    obj = theService["Description"];
                    if (obj != null)
                    {
                        strDescription = obj.ToString();
                    }

                    string strStartMode = theService["StartMode"].ToString();
                    string strState = theService["State"].ToString();

                    CServiceInfo theServiceInfo = new CServiceInfo();
                    theServiceInfo.ServiceName = strName;
                    theServiceInfo.ServiceCaption = strCaption;
                    theServiceInfo.ServiceDescription = strDescription;
                    theServiceInfo.ServiceStartMode = strStartMode;
                    theServiceInfo.ServiceState = strState;

                    m_listServiceInfo.Add(theServiceInfo);
                }
            }
            catch (ManagementException ex)
            {
                string strMsg = ex.Message;

                // The status, not the message text, which a localized system translates, tells
                // that credentials were given for the local machine.
                if (ex.ErrorCode == ManagementStatus.LocalCredentials)
                {
                    try
                    {
                        // A scope with no path targets the local root\cimv2 under the caller's own
                        // identity, so the user name and password are not used here.
                        ManagementScope theScope = new ManagementScope();
                        theScope.Connect();

                        ObjectQuery theQuery = new ObjectQuery("SELECT * FROM Win32_Service WHERE Name LIKE '%SQL%' OR DisplayName LIKE '%SQL Server%'");
                        ManagementObjectSearcher theSearcher = new ManagementObjectSearcher(theScope, theQuery);
                        foreach (ManagementObject theService in theSearcher.Get())
                        {
                            string strName = theService["Name"].ToString();
                            string strCaption = "";
                            object obj = theService["DisplayName"];
                            if (obj != null)
                            {
                                strCaption = obj.ToString();
                            }

                            string strDescription = "";
                            obj = theService["Description"];
                            if (obj != null)
                            {
                                strDescription = obj.ToString();
                            }

                            string strStartMode = theService["StartMode"].ToString();
                            string strState = theService["State"].ToString();

                            CServiceInfo theServiceInfo = new CServiceInfo();
                            theServiceInfo.ServiceName = strName;
                            theServiceInfo.ServiceCaption = strCaption;
                            theServiceInfo.ServiceDescription = strDescription;
                            theServiceInfo.ServiceStartMode = strStartMode;
                            theServiceInfo.ServiceState = strState;

                            m_listServiceInfo.Add(theServiceInfo);
                        }
                    }
                    catch (ManagementException ex1)
                    {
                        strMsg = ex1.Message;

                    }
                    catch (UnauthorizedAccessException ex1)
                    {
                        strMsg = ex1.Message;
                    }
                    catch (Exception ex1)
                    {
                        strMsg = ex1.Message;
                    }
                }
                // strMsg keeps the first failure's message unless the retry also failed, so the
                // local-credentials text is stored even when the local query succeeded.
                ServiceErrorMsg = strMsg;
            }
            catch (UnauthorizedAccessException ex)
            {
                ServiceErrorMsg = ex.Message;
            }
            catch (Exception ex)
            {
                ServiceErrorMsg = ex.Message;
            }
        }

        public void EnableCredentials(string strComputerName,
                                    string strUserName,
                                    string strPassword)
        {
            try
            {
                // With SRV1, DOM\bob and pa ss, this yields: USE "\\SRV1\admin$" /user:"DOM\bob"
                // "pa ss". An empty password drops the last argument entirely.
                string strArguments = "USE " + QuoteArgument("\\\\" + strComputerName + "\\admin$") + " " +
                        "/user:" + QuoteArgument(strUserName) + " " + QuoteArgument(strPassword);

                ProcessStartInfo ProcessInfo = new ProcessStartInfo();
                ProcessInfo.FileName = "net.exe";
                ProcessInfo.Arguments = strArguments;
                ProcessInfo.CreateNoWindow = true;
                ProcessInfo.UseShellExecute = false;
                ProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Waits at most 60,000 ms for net.exe to exit. The exit code is never read, so the
                // caller gets no sign of whether the share connected.
                Process.Start(ProcessInfo).WaitForExit(1 * 60 * 1000);
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
            }
        }

        /// <summary>
        /// Quotes one argument under the usual Windows command-line rules, where backslashes are
        /// literal except in runs that come right before a double quote.
        /// </summary>
        private static string QuoteArgument(string strValue)
        {
            // Null or empty input yields no text at all, not a pair of quotes.
            if (string.IsNullOrEmpty(strValue))
                return "";

            StringBuilder sb = new StringBuilder("\"");
            int iBackslashes = 0;
            foreach (char ch in strValue)
            {
                if (ch == '\\')
                {
                    iBackslashes++;
                    continue;
                }
                // Before a quote, the counted run is doubled plus one to escape the quote, so x\"y
                // becomes "x\\\"y". Before any other character the run is copied unchanged.
                if (ch == '"')
                    sb.Append('\\', iBackslashes * 2 + 1);
                else
                    sb.Append('\\', iBackslashes);
                sb.Append(ch);
                iBackslashes = 0;
            }
            // A trailing run is doubled so it cannot escape the closing quote: C:\dir\ becomes
            // "C:\dir\\".
            sb.Append('\\', iBackslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
