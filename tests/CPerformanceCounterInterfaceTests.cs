/*
 * Tests each getter of CPerformanceCounterInterface against this machine, checking only plausible
 * ranges because the figures are live. A last test points the interface at an unreachable name and
 * checks that every ref argument keeps its starting value. Where possible, starting values are
 * chosen so that a getter that writes nothing fails the assertion.
 */
using System;
using System.Threading;

using Xunit;

using NSPerformanceCounterInterface;

namespace NSPerformanceCounterInterface.Tests
{
    public class CPerformanceCounterInterfaceTests
    {
        [Fact]
        public void GetCPUUsageReadsThisMachine()
        {
            // A thread that spins on every processor keeps this machine fully busy.
            bool bStop = false;
            // Each thread is a foreground thread that spins until bStop is set, with one thread
            // per processor so that every core is busy during the reading.
            for (int i = 0; i < Environment.ProcessorCount; i++)
            {
                // Volatile.Read makes each pass see the write made in the finally block; a plain
                // read could be hoisted out of the loop, and then the loop would never end.
                new Thread(delegate() { while (!Volatile.Read(ref bStop)) { } }).Start();
            }
            int iCpuUsage = 0;
            try
            {
                new CPerformanceCounterInterface().GetCPUUsage(ref iCpuUsage);
            }
            finally
            {
                // This sits in finally so the spinning threads stop even if GetCPUUsage throws;
                // otherwise these foreground threads would keep the test process alive.
                Volatile.Write(ref bStop, true);
            }
            // A reading over a few ticks can still catch one idle while the threads start.
            Assert.InRange(iCpuUsage, 50, 100);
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
            // It starts at -1, outside 0 to 100, so the range check fails if the getter leaves it
            // untouched.
            int iPercentageFree = -1;
            new CPerformanceCounterInterface().GetDiskSpace(ref iFreeMegabytes, ref iPercentageFree);
            Assert.True(iFreeMegabytes > 0);
            Assert.InRange(iPercentageFree, 0, 100);
        }

        [Fact]
        public void GetDiskReadWriteInfoReadsThisMachine()
        {
            int iDiskRead = -1;
            int iDiskWrite = -1;
            new CPerformanceCounterInterface().GetDiskReadWriteInfo(ref iDiskRead, ref iDiskWrite);
            Assert.True(iDiskRead >= 0);
            Assert.True(iDiskWrite >= 0);
        }

        [Fact]
        public void GettersLeaveValuesWhenMachineCannotBeReached()
        {
            CPerformanceCounterInterface thePerformance = new CPerformanceCounterInterface();
            thePerformance.MachineName = "no-such-machine";
            // Zero rates are kept too, not replaced with made-up ones.
            int iCpuUsage = 7, iAvailableMBytes = 7, iFreeMegabytes = 7, iPercentageFree = 7, iDiskRead = 0, iDiskWrite = 0;

            thePerformance.GetCPUUsage(ref iCpuUsage);
            thePerformance.GetMemoryAvailableMBytes(ref iAvailableMBytes);
            thePerformance.GetDiskSpace(ref iFreeMegabytes, ref iPercentageFree);
            thePerformance.GetDiskReadWriteInfo(ref iDiskRead, ref iDiskWrite);

            // Comparing arrays reports all six values at once when any of them changed.
            Assert.Equal(new int[] { 7, 7, 7, 7, 0, 0 },
                new int[] { iCpuUsage, iAvailableMBytes, iFreeMegabytes, iPercentageFree, iDiskRead, iDiskWrite });
        }
    }
}
