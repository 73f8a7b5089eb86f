/*
 * Tests a mediator that returns a named handler's result, and a comms log written from parallel
 * threads, checked by reading its file back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Livewire318.Utilities;
using Xunit;

namespace Livewire318.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void MediatorRunsTheHandlerRegisteredUnderANameAndReturnsItsResult()
        {
            Mediator.Instance.Register("Echo Window", p => "echo " + p);

            Assert.Equal("echo 5", Mediator.Instance.SendMessage("Echo Window", 5));
            // An unregistered name yields null rather than an exception.
            Assert.Null(Mediator.Instance.SendMessage("No Such Window", 5));
        }

        [Fact]
        public void DebugLogKeepsEveryTimestampedLineWrittenFromManyThreads()
        {
            // A fresh GUID tags this run's lines so older entries in the shared Comms.log are
            // filtered out.
            string run = Guid.NewGuid().ToString("N");

            Parallel.For(0, 50, i => DebugLog.CommsWriteLine(DebugLog.MessageType.COMMS_RX, run + " " + i));

            string[] lines = File.ReadAllLines(Path.Combine(DebugLog.LogFolder, "Comms.log")).Where(l => l.Contains(run)).ToArray();
            // Exactly 50 matches shows no concurrent write was lost or merged.
            Assert.Equal(50, lines.Length);
            Assert.All(lines, l => Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} COMMS_RX: " + run + @" \d+$", l));
        }
    }
}
