/*
 * Checks ShouldBeIgnored in black-list and white-list mode with a list holding only "notepad",
 * once during a trial and once after the trial has run out, when nothing is ignored.
 */
using System.Collections.Generic;
using Xunit;
using static WindowTop.Settings.ExclusionsType;

namespace WindowTop.Tests
{
    public class ExclusionsTests
    {
        static Settings.ExclusionsType Exclusions(ExclusionModeType mode) =>
            new Settings.ExclusionsType { ExclusionMode = mode, Items = new List<string> { "notepad" } };

        [Fact]
        public void FullVersionIgnoresListedProgramsInBlackListAndUnlistedOnesInWhiteList()
        {
            // Zero days ago starts a trial, which gives the full version these asserts need.
            ActivationTests.StartTrialDaysAgo(0);

            Assert.True(Exclusions(ExclusionModeType.BlackList).ShouldBeIgnored("notepad"));
            Assert.False(Exclusions(ExclusionModeType.BlackList).ShouldBeIgnored("calc"));
            Assert.False(Exclusions(ExclusionModeType.WhiteList).ShouldBeIgnored("notepad"));
            Assert.True(Exclusions(ExclusionModeType.WhiteList).ShouldBeIgnored("calc"));
        }

        [Fact]
        public void FreeVersionIgnoresNothing()
        {
            ActivationTests.StartTrialDaysAgo(31);

            Assert.False(Exclusions(ExclusionModeType.BlackList).ShouldBeIgnored("notepad"));
            Assert.False(Exclusions(ExclusionModeType.WhiteList).ShouldBeIgnored("calc"));
        }
    }
}
