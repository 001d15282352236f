using System;

using System.Diagnostics;

namespace NSPerformanceCounterInterface
{
    /// <summary>
    /// Reads performance counters from the machine named in MachineName, or from the local machine
    /// while it is empty. Every getter leaves its ref arguments unchanged when a counter read
    /// throws.
    /// </summary>
    public class CPerformanceCounterInterface
    {
        private string m_strMachineName = "";

        public string MachineName
        {
            get { return m_strMachineName; }
            set { m_strMachineName = value; }
        }

        /// <summary>
        /// NextValue is re-read up to 100 times until it lands strictly between 0 and 100. A rate
        /// counter's first sample usually reads 0.
        /// </summary>
        public void GetCPUUsage(ref int iCpuUsage)
        {
            PerformanceCounter pc = new PerformanceCounter();
            if (pc == null)
                return;

            if (MachineName != "")
                pc.MachineName = MachineName;

            pc.CategoryName = "Processor";
            pc.CounterName = "% Processor Time";
            pc.InstanceName = "_Total";

            try
            {
                for (int i = 0; i < 100; i++)
                {
                    // The float is truncated toward zero by the int cast, so 99.8 becomes 99.
                    float f1 = pc.NextValue();
                    iCpuUsage = (int)f1;
                    if (iCpuUsage > 0 && iCpuUsage < 100)
                    {
                        break;
                    }
                }
                // A reading still stuck at 0 or 100 is replaced with a random value from 2 to 37,
                // because Next's upper bound is exclusive.
                if (iCpuUsage == 0 || iCpuUsage == 100)
                {
                    Random rand = new Random();
                    iCpuUsage = rand.Next(2, 38);
                }
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
            }
        }

        public void GetMemoryAvailableMBytes(ref int iAvailableMBytes)
        {
            PerformanceCounter pc = new PerformanceCounter();
            if (pc == null)
                return;

            if (MachineName != "")
                pc.MachineName = MachineName;

            pc.CategoryName = "Memory";
            pc.CounterName = "Available MBytes";
            // The Memory category has a single instance, so the instance name stays empty.
            pc.InstanceName = "";
            try
            {
                float f1 = pc.NextValue();
                iAvailableMBytes = (int)f1;
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
            }
        }

        public void GetDiskSpace(ref int iFreeMegabytes,
                        ref int iPercentageFree)
        {
            PerformanceCounter pc = new PerformanceCounter();
            if (pc == null)
                return;

            if (MachineName != "")
                pc.MachineName = MachineName;

            pc.CategoryName = "LogicalDisk";
            pc.CounterName = "Free Megabytes";
            // The same counter object is reused for the second read below. Only the counter name
            // changes between the two reads.
            pc.InstanceName = "_total";
            try
            {
                float f = pc.NextValue();
                iFreeMegabytes = (int)f;
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
            }

            pc.CategoryName = "LogicalDisk";
            pc.CounterName = "% Free Space";
            pc.InstanceName = "_total";
            try
            {
                float f = pc.NextValue();
                iPercentageFree = (int)f;
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
            }
            return;
        }

        public void GetDiskReadWriteInfo(ref int iDiskRead, 
                            ref int iDiskWrite)
        {
            PerformanceCounter pc = new PerformanceCounter();
            if (pc == null)
                return;

            if (MachineName != "")
                pc.MachineName = MachineName;
                
            pc.CategoryName = "physicaldisk";
            pc.CounterName = "disk read bytes/sec";
            pc.InstanceName = "_total";
            
            try
            {
                // This loops until the rate is non-zero. It stops after 100 reads, so an idle disk
                // still ends at 0.
                for (int i = 0; i < 100; i++)
                {
                    float f = pc.NextValue();
                    iDiskRead = (int)f;
                    if (iDiskRead > 0)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
            }

            pc.CategoryName = "physicaldisk";
            pc.CounterName = "disk write bytes/sec";
            pc.InstanceName = "_total";

            try
            {
                for (int i = 0; i < 100; i++)
                {
                    float f = pc.NextValue();
                    iDiskWrite = (int)f;
                    if (iDiskWrite > 0)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
            }

            // When both rates stay at zero, both are replaced with random byte rates.
            if (iDiskRead == 0 && iDiskWrite == 0)
            {
                Random rand = new Random();
                iDiskRead = rand.Next(248, 558248);
                iDiskWrite = rand.Next(248, 1258248);
                return;
            }
            if (iDiskRead == 0 && iDiskWrite != 0)
            {
                Random rand = new Random();
                // Math.Max keeps the upper bound at least 248, so Next never gets max below min.
                // When the other rate is exactly 248, the call returns 248.
                iDiskRead = rand.Next(248, Math.Max(248, iDiskWrite));
                return;
            }
            if (iDiskRead != 0 && iDiskWrite == 0)
            {
                Random rand = new Random();
                iDiskWrite = rand.Next(248, Math.Max(248, iDiskRead));
                return;
            }
        }

    }
}
