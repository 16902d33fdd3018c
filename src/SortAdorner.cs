/*
 * Draws a small black triangle near the right edge of an adorned element to show its sort
 * direction, pointing up for ascending and down for descending.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;

namespace DanceWizard
{
    // See http://stackoverflow.com/questions/918594/wpf-listview-sorting
    // See http://stackoverflow.com/questions/1257003/how-to-work-generically-with-adorner-layers

    public class SortAdorner : Adorner
    {
        /// <summary>
        /// A 7-wide, 4-tall triangle with its point at the top; descGeometry is the same shape
        /// flipped.
        /// </summary>
        private static Geometry ascGeometry =
                Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

        private static Geometry descGeometry =
                Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir)
             : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Nothing to see here if there's not enough width
            if (AdornedElement.RenderSize.Width < 20) return;

            // Puts the triangle 15 units in from the right edge and roughly centred vertically;
            // e.g. a height of 25 gives a top of 10.
            TranslateTransform transform = new TranslateTransform(
                    AdornedElement.RenderSize.Width - 15,
                    (AdornedElement.RenderSize.Height - 5) / 2);
            drawingContext.PushTransform(transform);

            Geometry geometry = ascGeometry;
            if (this.Direction == ListSortDirection.Descending)
                geometry = descGeometry;
            drawingContext.DrawGeometry(Brushes.Black, null, geometry);

            // Removes the transform pushed above so later drawing on this context is not offset.
            drawingContext.Pop();
        }
    }
}
