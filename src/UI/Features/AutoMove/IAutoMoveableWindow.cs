using WindowTop.Helpers;

namespace WindowTop.UI.Features.AutoMove
{
    /// <summary>
    /// A helper window (anchor or shrink box) that AutoMovableWinsManager moves out of the way of
    /// other windows and lines up on the work area of its target monitor.
    /// </summary>
    public interface IAutoMoveableWindow
    {
        PreferredLocation PreferredLocation { get; }

        /// <summary>
        /// A window gives way to a window of higher priority.
        /// </summary>
        int Priority { get; }

        Win32Native.MONITORINFOEX TargetMonitorInfoEx { get; }
    }
}
