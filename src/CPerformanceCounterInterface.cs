/*
 * Reads Windows performance counters for CPU load, available memory, free disk space and disk
 * throughput, either on the local machine or on the one named in MachineName. Each getter builds
 * its own PerformanceCounter and points it at a category, a counter and an instance. It writes
 * each truncated integer reading into a ref argument. Rate counters are sampled repeatedly with
 * short sleeps until a usable value appears. Exceptions are caught inside each method, so after a
 * failed read the ref argument holds the last value assigned, or the caller's value if no value
 * was assigned.
 */
using System;

using System.Diagnostics;
using System.Threading;

namespace NSPerformanceCounterInterface
{
    public class CPerformanceCounterInterface
    {
        /// <summary>
        /// Every getter reads this, so set it before calling them. Left empty, the counters keep
        /// their default machine name, which is the local computer.
        /// </summary>
        private string m_strMachineName = "";

        public string MachineName
        {
            get { return m_strMachineName; }
            set { m_strMachineName = value; }
        }

        /// <summary>
        /// NextValue is re-read up to 100 times, 10 ms apart, until it lands strictly between 0 and
        /// 100. A rate counter's first sample usually reads 0.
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
                    // A rate needs time between two reads to measure over.
                    Thread.Sleep(10);
                    // The float is cast, so the fraction is dropped: 37.9 becomes 37, and 0.6
                    // becomes 0, which keeps the loop going. After 100 misses, about one second of
                    // sleeping, the last reading stays, even if it is 0 or 100.
                    iCpuUsage = (int)pc.NextValue();
                    if (iCpuUsage > 0 && iCpuUsage < 100)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure ends the loop early and is not reported to the caller.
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
            pc.InstanceName = "";
            try
            {
                // Read once, with no sleep or retry, unlike the rate counters in the CPU and
                // disk-activity methods.
                iAvailableMBytes = (int)pc.NextValue();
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

            // The _total instance combines all logical disks, so both readings describe every
            // volume together, not one drive.
            pc.CategoryName = "LogicalDisk";
            pc.CounterName = "Free Megabytes";
            pc.InstanceName = "_total";
            try
            {
                iFreeMegabytes = (int)pc.NextValue();
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
            }

            // The same counter object is re-pointed at a second counter. Its own try block means a
            // failed first read does not skip this one.
            pc.CategoryName = "LogicalDisk";
            pc.CounterName = "% Free Space";
            pc.InstanceName = "_total";
            try
            {
                iPercentageFree = (int)pc.NextValue();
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
                
            // Uses the same retry scheme as GetCPUUsage, but any positive reading is accepted,
            // because bytes per second has no upper limit of 100.
            pc.CategoryName = "physicaldisk";
            pc.CounterName = "disk read bytes/sec";
            pc.InstanceName = "_total";
            
            try
            {
                // This loops until the rate is non-zero, reading every 10 ms. It stops after 100
                // reads, so an idle disk still ends at 0.
                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(10);
                    iDiskRead = (int)pc.NextValue();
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

            // With two loops of up to 100 reads each, one call can sleep for about two seconds in
            // total.
            pc.CategoryName = "physicaldisk";
            pc.CounterName = "disk write bytes/sec";
            pc.InstanceName = "_total";

            try
            {
                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(10);
                    iDiskWrite = (int)pc.NextValue();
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
        }

    }
}
