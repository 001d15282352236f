/*
 * Reads an optional computer name, user and password from the arguments, prints four figures from
 * CPerformanceCounterInterface, then lists services through CWMIInterface. The computer name goes
 * to both objects, but the user and password go only to CWMIInterface: first to EnableCredentials
 * when a user was given, then to GetServicesStatus. Results come back through ref arguments and
 * properties, not through return values.
 */
using System;

using NSPerformanceCounterInterface;

namespace NSPerformanceCounterExample
{
    /// <summary>
    /// Runs every job of the library once. Arguments: [computer [user password]].
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // A missing argument falls back to "." for this machine or to an empty string, and an
            // empty user name is what later skips EnableCredentials.
            string strComputerName = args.Length > 0 ? args[0] : ".";
            string strUserName = args.Length > 1 ? args[1] : "";
            string strPassword = args.Length > 2 ? args[2] : "";

            CPerformanceCounterInterface thePerformance = new CPerformanceCounterInterface();
            if (args.Length > 0)
                thePerformance.MachineName = strComputerName;

            // Each figure starts at 0 and is printed as it is. The tests expect a getter that
            // cannot reach the machine to leave its ref arguments unchanged, so an unreachable
            // computer prints zeros.
            int iCpuUsage = 0;
            thePerformance.GetCPUUsage(ref iCpuUsage);
            Console.WriteLine("CPU usage: " + iCpuUsage + " %");

            int iAvailableMBytes = 0;
            thePerformance.GetMemoryAvailableMBytes(ref iAvailableMBytes);
            Console.WriteLine("Available memory: " + iAvailableMBytes + " MB");

            int iFreeMegabytes = 0;
            int iPercentageFree = 0;
            thePerformance.GetDiskSpace(ref iFreeMegabytes, ref iPercentageFree);
            Console.WriteLine("Free disk space: " + iFreeMegabytes + " MB (" + iPercentageFree + " %)");

            int iDiskRead = 0;
            int iDiskWrite = 0;
            thePerformance.GetDiskReadWriteInfo(ref iDiskRead, ref iDiskWrite);
            Console.WriteLine("Disk read: " + iDiskRead + " bytes/s, disk write: " + iDiskWrite + " bytes/s");

            CWMIInterface theWMI = new CWMIInterface();
            if (strUserName != "")
                theWMI.EnableCredentials(strComputerName, strUserName, strPassword);

            theWMI.GetServicesStatus(strComputerName, strUserName, strPassword);
            foreach (CServiceInfo theServiceInfo in theWMI.ServiceInfoList)
            {
                Console.WriteLine("Service: " + theServiceInfo.ServiceName + ", " + theServiceInfo.ServiceCaption +
                    ", " + theServiceInfo.ServiceStartMode + ", " + theServiceInfo.ServiceState);
            }
            // The message is checked after the list because the tests expect a local retry without
            // credentials to fill the list and still leave a message.
            if (theWMI.ServiceErrorMsg != "")
                Console.WriteLine("Service error: " + theWMI.ServiceErrorMsg);
        }
    }
}
