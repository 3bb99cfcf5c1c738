/*
 * Routes mouse-wheel input to the nearest ScrollViewer that can still move in the wheel's
 * direction, walking up the visual and logical trees from the event's source. The offset is
 * computed and clamped here and the event is marked handled. This way an inner viewer at its limit
 * passes the wheel on to an outer one. LastTrace records the outcome of the last call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using L = ImageTrim.Localization.Lang;

namespace ImageTrim.UI
{
    // 滚轮路由。
    // 把原始 delta 转发给鼠标下方最近的、还能朝该方向滚动的 ScrollViewer。
    internal static class WheelRouter
    {
        /// <summary>
        /// Step per 120-unit notch: logical units when the viewer has CanContentScroll set,
        /// device-independent pixels otherwise.
        /// </summary>
        private const double LinesPerNotch = 3;
        private const double PixelsPerNotch = 56;

        // 排查滚轮用：记录最后一次转发的结果。
        internal static string LastTrace = "";

        public static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Events that are already handled or have zero delta are left for normal processing.
            if (e.Handled || e.Delta == 0) { return; }

            DependencyObject origin = e.OriginalSource as DependencyObject
              ?? e.Source as DependencyObject
              ?? sender as DependencyObject;
            ScrollViewer viewer = FindScrollable(origin, e.Delta);
            if (viewer == null) { LastTrace = "miss origin=" + (origin == null ? "null" : origin.GetType().Name); return; }

            // Example: one notch down gives delta -120 and notches -1, so a pixel-scrolling viewer
            // at offset 100 moves to 100 + 56 = 156. The result is then clamped to the range 0 to
            // ScrollableHeight.
            double notches = e.Delta / 120.0;
            double step = viewer.CanContentScroll ? LinesPerNotch : PixelsPerNotch;
            double offset = viewer.VerticalOffset - notches * step;
            if (offset < 0) { offset = 0; }
            double max = viewer.ScrollableHeight;
            if (offset > max) { offset = max; }

            LastTrace = "via " + (viewer.Name == "" ? viewer.GetType().Name : viewer.Name) + " -> " + offset.ToString("0");
            viewer.ScrollToVerticalOffset(offset);
            e.Handled = true;
        }

        private static ScrollViewer FindScrollable(DependencyObject node, int delta)
        {
            for (; node != null; node = ParentOf(node))
            {
                ScrollViewer v = node as ScrollViewer;
                if (v != null && CanScroll(v, delta)) { return v; }
            }
            return null;
        }

        private static bool CanScroll(ScrollViewer viewer, int delta)
        {
            // Rejects viewers with nothing to scroll or a disabled vertical bar. A positive delta
            // (wheel up) needs room above the current offset, and a negative one needs room below.
            if (viewer.ScrollableHeight <= 0) { return false; }
            if (viewer.VerticalScrollBarVisibility == ScrollBarVisibility.Disabled) { return false; }
            return delta > 0 ? viewer.VerticalOffset > 0 : viewer.VerticalOffset < viewer.ScrollableHeight;
        }

        /// <summary>
        /// Prefers the visual parent, then the logical parent. Content elements such as text runs
        /// are not Visuals, so they climb through ContentOperations or their logical Parent to
        /// reach their container.
        /// </summary>
        private static DependencyObject ParentOf(DependencyObject node)
        {
            Visual v = node as Visual;
            if (v != null)
            {
                DependencyObject visualParent = VisualTreeHelper.GetParent(v);
                if (visualParent != null) { return visualParent; }
            }
            FrameworkElement fe = node as FrameworkElement;
            if (fe != null && fe.Parent != null) { return fe.Parent; }
            ContentElement ce = node as ContentElement;
            if (ce != null)
            {
                DependencyObject parent = ContentOperations.GetParent(ce);
                if (parent == null)
                {
                    FrameworkContentElement fce = ce as FrameworkContentElement;
                    if (fce != null) { parent = fce.Parent; }
                }
                if (parent != null) { return parent; }
            }
            return null;
        }
    }
}
