// This class based on available examples of code to zoom and scroll images
// or video frames in an Image control but put inside a Border.
//
// Refer to:
//   https://stackoverflow.com/questions/13066353/how-to-implement-zoom-and-pan-in-wpf-using-a-mousewheel-or-scrollviewer
//   https://stackoverflow.com/questions/44182155/creating-a-zoom-and-pan-in-wpf-using-a-mousewheel-and-drag/44182155#44182155
//   https://social.msdn.microsoft.com/Forums/vstudio/en-US/403d0a26-dd72-4703-bca3-e51d4007e4f1/wpf-zoominout-scaling-a-video-in-mediaelement?forum=wpf

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DanceWizard
{
    /// <summary>
    /// Border that zooms and pans its single child by applying scale and translate transforms to
    /// it. The mouse wheel zooms about the cursor, a left-button drag pans, and a right-click
    /// resets.
    /// </summary>
    public class ZoomBorder : Border
    {
        public enum ZoomDirection : int
        {
            In = 0,
            Out = 1,
            /// <summary>
            /// Reset is handled by Zoom as a separate case that restores the identity transform
            /// instead of stepping the scale.
            /// </summary>
            Reset = 2,
        }

        /// <summary>
        /// child caches the element the transforms were set up on. start is the mouse position in
        /// border coordinates when a drag begins, and origin is the translation at that moment.
        /// </summary>
        private UIElement child = null;
        private Point origin;
        private Point start;

        public ZoomBorder()
        {
        }

        /// <summary>
        /// Both getters assume RenderTransform is the TransformGroup built by Initialize. Any other
        /// transform makes the cast fail, and a group without the wanted type makes First throw.
        /// </summary>
        private TranslateTransform GetTranslateTransform(UIElement element)
        {
            return (TranslateTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is TranslateTransform);
        }

        private ScaleTransform GetScaleTransform(UIElement element)
        {
            return (ScaleTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is ScaleTransform);
        }

        public override UIElement Child
        {
            get { return base.Child; }
            // Initialize runs only for a new non-null child and before base.Child is assigned.
            // Assigning null leaves the cached child field and the handlers in place.
            set
            {
                if (value != null && value != Child)
                    Initialize(value);
                base.Child = value;
            }
        }

        public void Initialize(UIElement element)
        {
            child = element;
            if (child != null)
            {
                // The scale comes before the translate, so translation is in unscaled border
                // pixels. With RenderTransformOrigin at (0,0), scaling grows the child from its
                // top-left corner.
                TransformGroup group = new TransformGroup();
                ScaleTransform scaleTransform = new ScaleTransform();
                group.Children.Add(scaleTransform);
                TranslateTransform translateTransform = new TranslateTransform();
                group.Children.Add(translateTransform);
                child.RenderTransform = group;
                child.RenderTransformOrigin = new Point(0.0, 0.0);
                MouseWheel -= child_MouseWheel;                 // once, however often the child changes
                MouseLeftButtonDown -= child_MouseLeftButtonDown;
                MouseLeftButtonUp -= child_MouseLeftButtonUp;
                MouseMove -= child_MouseMove;
                PreviewMouseRightButtonDown -= child_PreviewMouseRightButtonDown;
                MouseWheel += child_MouseWheel;
                MouseLeftButtonDown += child_MouseLeftButtonDown;
                MouseLeftButtonUp += child_MouseLeftButtonUp;
                MouseMove += child_MouseMove;
                PreviewMouseRightButtonDown += child_PreviewMouseRightButtonDown;
            }
        }

        public void Reset()
        {
            if (child != null)
            {
                ScaleTransform scaleTransform = GetScaleTransform(child);
                scaleTransform.ScaleX = 1.0;
                scaleTransform.ScaleY = 1.0;

                TranslateTransform translateTransform = GetTranslateTransform(child);
                translateTransform.X = 0.0;
                translateTransform.Y = 0.0;
            }
        }

        /// <summary>
        /// Steps the scale by 0.1. Zooming out is refused while either scale is at or below 1.0, so
        /// the child never shrinks below its natural size.
        /// </summary>
        public void Zoom(ZoomDirection direction)
        {
            if (direction == ZoomDirection.Reset)
            {
                Reset();
                return;
            }

            // A child must already be set here, since this path has no null check and the getters
            // dereference the child.
            ScaleTransform scaleTransform = GetScaleTransform(child);
            TranslateTransform translateTransform = GetTranslateTransform(child);
            double zoom = direction == ZoomDirection.In ? 0.1 : -0.1;
            if (direction == ZoomDirection.Out && (scaleTransform.ScaleX <= 1.0 || scaleTransform.ScaleY <= 1.0))
                return;

            scaleTransform.ScaleX += zoom;
            scaleTransform.ScaleY += zoom;
            // Shifts by half the added size to keep the centre still. With ActualWidth 800 at
            // scale 1 and no pan, zooming in makes X -40; the content point at 400 maps to
            // 400×1.1−40 = 400.
            translateTransform.X -= ActualWidth * zoom / 2.0;
            translateTransform.Y -= ActualHeight * zoom / 2.0;
        }

        private void child_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (child != null)
            {
                ScaleTransform scaleTransform = GetScaleTransform(child);
                TranslateTransform translateTransform = GetTranslateTransform(child);

                // Every wheel notch steps the scale by 0.2 regardless of the magnitude of Delta.
                double zoom = e.Delta > 0 ? 0.2 : -0.2;
                if (zoom < 0.0 && (scaleTransform.ScaleX <= 1.0 || scaleTransform.ScaleY <= 1.0))
                    return;

                // Keeps the content point under the cursor fixed on screen. For example, with
                // relative.X 100, scale 1 and X 0, absoluteX is 100. After the scale becomes 1.2,
                // X = 100−120 = −20, and 100×1.2−20 is still 100.
                Point relative = e.GetPosition(child);
                double absoluteX = relative.X * scaleTransform.ScaleX + translateTransform.X;
                double absoluteY = relative.Y * scaleTransform.ScaleY + translateTransform.Y;

                scaleTransform.ScaleX += zoom;
                scaleTransform.ScaleY += zoom;

                translateTransform.X = absoluteX - relative.X * scaleTransform.ScaleX;
                translateTransform.Y = absoluteY - relative.Y * scaleTransform.ScaleY;
            }
        }

        private void child_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (child != null)
            {
                TranslateTransform translateTransform = GetTranslateTransform(child);
                // start is taken relative to the border rather than the child, so the child's own
                // moving transform does not skew the drag distance.
                start = e.GetPosition(this);
                origin = new Point(translateTransform.X, translateTransform.Y);
                Cursor = Cursors.Hand;
                // Capturing the mouse on the child keeps move events arriving when the cursor
                // leaves it. child_MouseMove treats that capture as the sign that a drag is in
                // progress.
                child.CaptureMouse();
            }
        }

        private void child_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (child != null)
            {
                child.ReleaseMouseCapture();
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Handling the tunnelling preview event on the border resets the view before the child
        /// sees the right-click.
        /// </summary>
        private void child_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
        }

        private void child_MouseMove(object sender, MouseEventArgs e)
        {
            if (child != null)
            {
                if (child.IsMouseCaptured)
                {
                    TranslateTransform translateTransform = GetTranslateTransform(child);
                    // The translation becomes origin plus the mouse movement. Dragging 30 px right
                    // gives offset.X −30, so X = origin.X+30.
                    Vector offset = start - e.GetPosition(this);
                    translateTransform.X = origin.X - offset.X;
                    translateTransform.Y = origin.Y - offset.Y;
                }
            }
        }
    }
}
