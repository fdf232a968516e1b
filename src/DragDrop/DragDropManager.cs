using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using XamlIconViewer.DragDrop;

namespace XamlIconViewer
{
    /// <summary>
    /// Drags data out of an element with faded copies that follow the mouse, and marks the
    /// element that a drag is over.
    /// </summary>
    public class DragDropManager
    {
        public static readonly DependencyProperty IsDragOverProperty =
            DependencyProperty.RegisterAttached("IsDragOver", typeof(bool), typeof(DragDropManager), new PropertyMetadata(false));

        public static bool GetIsDragOver(DependencyObject element)
        {
            return (bool)element.GetValue(IsDragOverProperty);
        }

        public static void SetIsDragOver(DependencyObject element, bool value)
        {
            element.SetValue(IsDragOverProperty, value);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CursorPoint
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out CursorPoint point);

        private UIElement source;

        public DragDropManager(UIElement source)
        {
            this.source = source;
        }

        /// <summary>
        /// Shows each feedback at its position over the source, moves them with the mouse while
        /// the drag runs and removes them after.
        /// </summary>
        public void BeginDrapDrop(UIElement[] feedbacks, object data, DragDropEffects allowedEffects, Point[] positions)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(source);
            DrapDropVisualAdorner[] adorners = new DrapDropVisualAdorner[feedbacks.Length];
            for (int i = 0; i < feedbacks.Length; i++)
            {
                adorners[i] = new DrapDropVisualAdorner(source, feedbacks[i], positions[i].X, positions[i].Y);
                layer.Add(adorners[i]);
            }

            // The mouse is captured while the drag runs, so its position is read from the system.
            Point start = CursorPosition();
            GiveFeedbackEventHandler follow = delegate
            {
                Point now = CursorPosition();
                foreach (DrapDropVisualAdorner adorner in adorners)
                    adorner.SetOffset(now.X - start.X, now.Y - start.Y);
            };

            source.GiveFeedback += follow;
            try
            {
                System.Windows.DragDrop.DoDragDrop(source, data, allowedEffects);
            }
            finally
            {
                source.GiveFeedback -= follow;
                foreach (DrapDropVisualAdorner adorner in adorners)
                    layer.Remove(adorner);
            }
        }

        private Point CursorPosition()
        {
            CursorPoint point;
            GetCursorPos(out point);
            return source.PointFromScreen(new Point(point.X, point.Y));
        }
    }
}
