/*
 * Checks that BinArray passes on each held Bin's property changes as BinChanged, with the bin as
 * sender, and stops once a bin is removed or replaced.
 */
using System.Collections.Generic;
using SylaLix.CustomTypes;
using Xunit;

namespace Livewire318.Tests
{
    public class RadarFeedTests
    {
        [Fact]
        public void BinArrayReRaisesEachBinChangeAndForgetsRemovedBins()
        {
            BinArray bins = new BinArray();
            Bin first = new Bin { BinNumber = 1 };
            Bin second = new Bin { BinNumber = 2 };
            bins.Add(first);
            bins.Add(second);
            List<string> seen = new List<string>();
            bins.BinChanged += (sender, e) => seen.Add(((Bin)sender).BinNumber + ":" + e.PropertyName);

            second.StrengthPercentage = 80;
            bins.Remove(first);
            first.StrengthPercentage = 50;
            Bin third = new Bin { BinNumber = 3 };
            // After first is removed the array holds only second, so index 0 replaces second with
            // third. Only second's 80 and third's 30 are reported.
            bins[0] = third;
            second.StrengthPercentage = null;
            third.StrengthPercentage = 30;

            Assert.Equal(new[] { "2:StrengthPercentage", "3:StrengthPercentage" }, seen);
        }
    }
}
