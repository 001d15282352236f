using Xunit;

using NSPerformanceCounterInterface;

namespace NSPerformanceCounterInterface.Tests
{
    public class CPerformanceCounterInterfaceTests
    {
        [Fact]
        public void GetCPUUsageReadsThisMachine()
        {
            int iCpuUsage = 0;
            new CPerformanceCounterInterface().GetCPUUsage(ref iCpuUsage);
            Assert.InRange(iCpuUsage, 1, 99);
        }

        [Fact]
        public void GetMemoryAvailableMBytesReadsThisMachine()
        {
            int iAvailableMBytes = 0;
            new CPerformanceCounterInterface().GetMemoryAvailableMBytes(ref iAvailableMBytes);
            Assert.True(iAvailableMBytes > 0);
        }

        [Fact]
        public void GetDiskSpaceReadsThisMachine()
        {
            int iFreeMegabytes = 0;
            int iPercentageFree = -1;
            new CPerformanceCounterInterface().GetDiskSpace(ref iFreeMegabytes, ref iPercentageFree);
            Assert.True(iFreeMegabytes > 0);
            Assert.InRange(iPercentageFree, 0, 100);
        }

        [Fact]
        public void GetDiskReadWriteInfoReadsThisMachine()
        {
            int iDiskRead = 0;
            int iDiskWrite = 0;
            new CPerformanceCounterInterface().GetDiskReadWriteInfo(ref iDiskRead, ref iDiskWrite);
            Assert.True(iDiskRead > 0);
            Assert.True(iDiskWrite > 0);
        }

        [Fact]
        public void GettersLeaveValuesWhenMachineCannotBeReached()
        {
            CPerformanceCounterInterface thePerformance = new CPerformanceCounterInterface();
            thePerformance.MachineName = "no-such-machine";
            int iCpuUsage = 7, iAvailableMBytes = 7, iFreeMegabytes = 7, iPercentageFree = 7, iDiskRead = 7, iDiskWrite = 7;

            thePerformance.GetCPUUsage(ref iCpuUsage);
            thePerformance.GetMemoryAvailableMBytes(ref iAvailableMBytes);
            thePerformance.GetDiskSpace(ref iFreeMegabytes, ref iPercentageFree);
            thePerformance.GetDiskReadWriteInfo(ref iDiskRead, ref iDiskWrite);

            Assert.Equal(new int[] { 7, 7, 7, 7, 7, 7 },
                new int[] { iCpuUsage, iAvailableMBytes, iFreeMegabytes, iPercentageFree, iDiskRead, iDiskWrite });
        }
    }
}
