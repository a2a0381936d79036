using System;
using WindowTop.Logic;
using Xunit;

namespace WindowTop.Tests
{
    /// <summary>
    /// Runs Renderer against the stand-in renderer program that the build puts beside WindowTop.
    /// </summary>
    public class RendererTests : IDisposable
    {
        private readonly Renderer renderer = new Renderer(IntPtr.Zero);

        public void Dispose() => renderer.StopProcess();

        private bool StartGlass(double backgroundLevel = 0.5) =>
            renderer.StartGlassMode(false, true, backgroundLevel, 0, 1, 0.5, 2, false);

        [Fact]
        public void StartGlassMode_AcknowledgesLevelChanges_UntilStopped()
        {
            Assert.True(StartGlass());
            Assert.True(renderer.IsStillRunning());
            Assert.True(renderer.SetBlurLevel(5));
            Assert.True(renderer.SetDarkBackground(true));

            renderer.StopProcess();
            Assert.False(renderer.IsStillRunning());
            // With the process stopped, a command gets no answer and the setter returns false.
            Assert.False(renderer.SetBlurLevel(5));
        }

        [Fact]
        public void StartDarkMode_AfterGlassMode_StartsAgain()
        {
            Assert.True(StartGlass());
            Assert.True(renderer.StartDarkMode(true, false, true));
            Assert.True(renderer.IsStillRunning());
        }

        [Fact]
        public void SetLevel_NotANumber_IsRefusedAndRendererKeepsRunning()
        {
            Assert.True(StartGlass());
            Assert.False(renderer.SetBrightnessLevel(double.NaN));
            Assert.True(renderer.IsStillRunning());
            Assert.True(renderer.SetBrightnessLevel(0.25));
        }

        [Fact]
        public void StartGlassMode_RefusedOptions_FailsAndLeavesNoProcess()
        {
            Assert.False(StartGlass(double.NaN));
            Assert.False(renderer.IsStillRunning());
        }
    }
}
