// Stand-in for System.Diagnostics.PerformanceCounter (Windows performance counters), whose real
// package throws PlatformNotSupportedException on Linux. It reads the same figures from this
// machine's /proc and mounted file systems, and reaches no other machine.
using System.Collections.Generic;
using System.IO;

namespace System.Diagnostics
{
    public class PerformanceCounter
    {
        private string m_strMachineName = ".";
        private string m_strCategoryName = "";
        private string m_strCounterName = "";
        private string m_strInstanceName = "";
        // The previous sample of a rate counter: its count and its base (ticks or time).
        private long[] m_aPrevious;

        // Setting any property starts the counter over, so the previous sample is dropped.
        public string MachineName
        {
            get { return m_strMachineName; }
            set { m_strMachineName = value; m_aPrevious = null; }
        }

        public string CategoryName
        {
            get { return m_strCategoryName; }
            set { m_strCategoryName = value; m_aPrevious = null; }
        }

        public string CounterName
        {
            get { return m_strCounterName; }
            set { m_strCounterName = value; m_aPrevious = null; }
        }

        public string InstanceName
        {
            get { return m_strInstanceName; }
            set { m_strInstanceName = value; m_aPrevious = null; }
        }

        public float NextValue()
        {
            if (!IsLocalMachine(m_strMachineName))
                throw new InvalidOperationException("Machine '" + m_strMachineName +
                    "' cannot be reached: this stand-in reads the local machine only.");

            switch ((m_strCategoryName + "\\" + m_strCounterName).ToLowerInvariant())
            {
                case "processor\\% processor time":
                    CheckInstance("_total");
                    return NextRate(ReadCpuTicks(), 100);
                case "physicaldisk\\disk read bytes/sec":
                    CheckInstance("_total");
                    return NextRate(ReadDiskBytes(5), Stopwatch.Frequency);
                case "physicaldisk\\disk write bytes/sec":
                    CheckInstance("_total");
                    return NextRate(ReadDiskBytes(9), Stopwatch.Frequency);
                case "memory\\available mbytes":
                    CheckInstance("");
                    foreach (string strLine in File.ReadLines("/proc/meminfo"))
                    {
                        if (strLine.StartsWith("MemAvailable:"))
                            return long.Parse(Fields(strLine)[1]) / 1024f;
                    }
                    break;
                case "logicaldisk\\free megabytes":
                    CheckInstance("_total");
                    return ReadFreeSpace()[0] / (1024f * 1024f);
                case "logicaldisk\\% free space":
                    CheckInstance("_total");
                    long[] aSpace = ReadFreeSpace();
                    return aSpace[1] == 0 ? 0 : 100f * aSpace[0] / aSpace[1];
            }
            throw new InvalidOperationException("Counter '" + m_strCounterName + "' of category '" +
                m_strCategoryName + "' does not exist on this machine.");
        }

        internal static bool IsLocalMachine(string strName)
        {
            return strName == "." || string.Equals(strName, "localhost", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(strName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        private void CheckInstance(string strInstance)
        {
            if (!string.Equals(m_strInstanceName, strInstance, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Instance '" + m_strInstanceName +
                    "' does not exist in category '" + m_strCategoryName + "'.");
        }

        // Keeps the sample and returns the rate of its count per unit of its base since the previous
        // one: 0 for the first sample, and where the base has not moved.
        private float NextRate(long[] aSample, double dScale)
        {
            long[] aPrevious = m_aPrevious;
            m_aPrevious = aSample;
            if (aPrevious == null || aSample[1] == aPrevious[1])
                return 0;
            return (float)(dScale * (aSample[0] - aPrevious[0]) / (aSample[1] - aPrevious[1]));
        }

        private static string[] Fields(string strLine)
        {
            return strLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // Busy ticks and all ticks (user to steal) of the cpu line; idle and iowait are not busy.
        private static long[] ReadCpuTicks()
        {
            string[] aFields = null;
            foreach (string strLine in File.ReadLines("/proc/stat"))
            {
                aFields = Fields(strLine);
                if (aFields[0] == "cpu")
                    break;
            }
            long lAll = 0;
            for (int i = 1; i <= 8; i++)
                lAll += long.Parse(aFields[i]);
            return new long[] { lAll - long.Parse(aFields[4]) - long.Parse(aFields[5]), lAll };
        }

        // Bytes (sectors of 512 bytes in the given column) over the whole disks, and the time.
        private static long[] ReadDiskBytes(int iColumn)
        {
            long lSectors = 0;
            foreach (string strLine in File.ReadLines("/proc/diskstats"))
            {
                string[] aFields = Fields(strLine);
                if (Directory.Exists("/sys/block/" + aFields[2] + "/device"))
                    lSectors += long.Parse(aFields[iColumn]);
            }
            return new long[] { lSectors * 512, Stopwatch.GetTimestamp() };
        }

        // Free bytes and size in bytes over the mounted /dev/ devices, each device once.
        private static long[] ReadFreeSpace()
        {
            long[] aSpace = new long[2];
            List<string> listDevices = new List<string>();
            foreach (string strLine in File.ReadLines("/proc/mounts"))
            {
                string[] aFields = Fields(strLine);
                if (!aFields[0].StartsWith("/dev/") || listDevices.Contains(aFields[0]))
                    continue;
                listDevices.Add(aFields[0]);
                DriveInfo theDrive = new DriveInfo(aFields[1]);
                aSpace[0] += theDrive.TotalFreeSpace;
                aSpace[1] += theDrive.TotalSize;
            }
            return aSpace;
        }
    }
}
