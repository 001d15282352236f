/*
 * Runs CWMIInterface against the stub WMI, whose services come from stubs/services.tsv. The static
 * constructor points WMI_SERVICES at that file and puts the stubs folder first on PATH before any
 * test runs. Rows flattens the service list into pipe-joined text in the same column order as
 * s_aSqlServices. The tests cover a plain local query, credentials on a local name, an unreachable
 * computer and the arguments that EnableCredentials passes on.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Xunit;

using NSPerformanceCounterInterface;

namespace NSPerformanceCounterInterface.Tests
{
    public class CWMIInterfaceTests
    {
        // The rows of stubs/services.tsv that the library's query matches.
        private static readonly string[] s_aSqlServices = new string[]
        {
            "MSSQLSERVER|SQL Server (MSSQLSERVER)|Provides storage, processing and controlled access of data.|Auto|Running",
            "SQLSERVERAGENT|SQL Server Agent (MSSQLSERVER)|Executes jobs and alerts for SQL Server.|Manual|Stopped",
            "ReportServer|SQL Server Reporting Services (MSSQLSERVER)|Manages, runs and delivers reports.|Disabled|Stopped",
            "mysqld|mysqld||Auto|Running",
        };

        /// <summary>
        /// Four levels up from the build output folder, such as tests/bin/Debug/&lt;framework&gt;/,
        /// is the folder that holds both tests and stubs.
        /// </summary>
        private static readonly string s_strStubs =
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs"));

        /// <summary>
        /// Environment variables are process-wide, so these settings also reach any other test
        /// class in the same run.
        /// </summary>
        static CWMIInterfaceTests()
        {
            Environment.SetEnvironmentVariable("WMI_SERVICES", Path.Combine(s_strStubs, "services.tsv"));
            Environment.SetEnvironmentVariable("PATH", s_strStubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// A null description joins as nothing, so the mysqld row reads
        /// "mysqld|mysqld||Auto|Running".
        /// </summary>
        private static List<string> Rows(CWMIInterface theWMI)
        {
            List<string> listRows = new List<string>();
            foreach (CServiceInfo theServiceInfo in theWMI.ServiceInfoList)
            {
                listRows.Add(theServiceInfo.ServiceName + "|" + theServiceInfo.ServiceCaption + "|" +
                    theServiceInfo.ServiceDescription + "|" + theServiceInfo.ServiceStartMode + "|" + theServiceInfo.ServiceState);
            }
            return listRows;
        }

        [Fact]
        public void GetServicesStatusListsSqlServicesOfThisMachine()
        {
            CWMIInterface theWMI = new CWMIInterface();
            theWMI.GetServicesStatus(".", "", "");
            Assert.Equal(s_aSqlServices, Rows(theWMI));
            Assert.Equal("", theWMI.ServiceErrorMsg);
        }

        [Fact]
        public void GetServicesStatusRetriesLocallyWithoutCredentials()
        {
            CWMIInterface theWMI = new CWMIInterface();
            // localhost is local, so the stub's Connect rejects the credentials. The full list is
            // still expected, together with the first error message, so the interface is expected
            // to retry without credentials.
            theWMI.GetServicesStatus("localhost", "someuser", "somepassword");
            Assert.Equal(s_aSqlServices, Rows(theWMI));
            Assert.Equal("User credentials cannot be used for local connections ", theWMI.ServiceErrorMsg);
        }

        [Fact]
        public void GetServicesStatusStoresTheErrorOfAnotherComputer()
        {
            CWMIInterface theWMI = new CWMIInterface();
            theWMI.GetServicesStatus("no-such-machine", "someuser", "somepassword");
            Assert.Empty(theWMI.ServiceInfoList);
            Assert.Equal("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", theWMI.ServiceErrorMsg);
        }

        [Fact]
        public void EnableCredentialsRunsNetUseWithTheArgumentsAsGiven()
        {
            string strFile = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("NET_USE_FILE", strFile);
            try
            {
                // The quote, the space and the trailing backslash in the password check that each
                // argument reaches the program unchanged. The expected file holds the admin$ share
                // path, the user and the password separated by tabs, and TrimEnd drops the closing
                // newline.
                new CWMIInterface().EnableCredentials("host", @"DOM\user", "pa\"ss word\\");
                Assert.Equal("\\\\host\\admin$\tDOM\\user\tpa\"ss word\\", File.ReadAllText(strFile).TrimEnd('\n'));
            }
            finally
            {
                File.Delete(strFile);
            }
        }
    }
}
