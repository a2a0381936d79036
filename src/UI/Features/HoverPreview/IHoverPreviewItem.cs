using System;
using System.Windows;
using WindowTop.Logic;

namespace WindowTop.UI.Features.HoverPreview
{
    /// <summary>
    /// A helper window (anchor or shrink box) that shows a live preview of its window while the
    /// mouse hovers over it.
    /// </summary>
    public interface IHoverPreviewItem
    {
        Window WpfWindow { get; }

        /// <summary>
        /// The monitor the item is on; the preview is placed on the same one.
        /// </summary>
        IntPtr CurrentMonitorHandle { get; }

        WindowItem WindowItem { get; }

        bool PreviewWithBigOffset { get; }

        int OriginalWindowXSize { get; }

        int OriginalWindowYSize { get; }
    }
}
