/*
 * Draws a given element over an adorned element in the WPF adorner layer, positioned by transforms
 * rather than by layout. That element is the adorner's single visual child and is arranged to the
 * adorner's full size. Its position combines a fixed base offset given at construction with a
 * movable offset. Changing the movable offset asks the parent adorner layer to update, so it
 * fetches the transform again.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace XamlIconViewer.DragDrop
{
    internal class DrapDropVisualAdorner : Adorner
    {
        private UIElement visual;
        private double offsetX = 0.0;
        private double offsetY = 0.0;
        private Point baseOffset;

        public DrapDropVisualAdorner(UIElement adornedElement, UIElement visual, double x, double y)
            : base(adornedElement)
        {
            this.visual = visual;
            // With hit testing off, hit tests pass through this visual to the elements beneath it.
            this.visual.IsHitTestVisible = false;
            this.baseOffset = new Point(x, y);
        }

        public DrapDropVisualAdorner(UIElement adornedElement, UIElement visual)
            : this(adornedElement, visual, 0.0, 0.0)
        {
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored; with one child, only index 0 is valid.
            return visual;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.visual.Arrange(new Rect(finalSize));

            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            // Both offsets are applied before the layer's transform. For example, a base of (5,5)
            // and an offset of (100,40) shift the visual by (105,45) relative to the adorned
            // element.
            result.Children.Add(new TranslateTransform(baseOffset.X, baseOffset.Y));
            result.Children.Add(new TranslateTransform(offsetX, offsetY));
            result.Children.Add(base.GetDesiredTransform(transform));
            return result;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            visual.Measure(constraint);
            return visual.DesiredSize;
        }

        public double OffsetX
        {
            get
            {
                return offsetX;
            }
            set
            {
                offsetX = value;
                OnLocationChanged();
            }
        }
        public double OffsetY
        {
            get
            {
                return offsetY;
            }
            set
            {
                offsetY = value;
                OnLocationChanged();
            }
        }

        /// <summary>
        /// Sets both offsets with one layer update instead of the two the properties would trigger.
        /// </summary>
        public void SetOffset(double x, double y)
        {
            offsetX = x;
            offsetY = y;
            OnLocationChanged();
        }

        private void OnLocationChanged()
        {
            AdornerLayer layer = VisualTreeHelper.GetParent(this) as AdornerLayer;
            // Before the adorner is added to a layer its parent is null, so the update is skipped.
            if (layer != null)
                layer.Update(AdornedElement);
        }
    }
}
