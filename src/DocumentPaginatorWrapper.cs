/*
 * Wraps another DocumentPaginator so that each page it produces gets margins, an optional title
 * above the content, a one-based page number and an optional footer. The constructor shrinks the
 * inner paginator's page size by the margins. GetPage then nests the inner page's visual together
 * with text visuals drawn by DrawFunction, and shifts the whole group by the margin. Page count,
 * validity, size and source are passed straight through to the inner paginator.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;
using System.Windows.Controls;


namespace DanceWizard
{
    public class DocumentPaginatorWrapper : DocumentPaginator
    {
        private Size m_PageSize;
        private Size m_Margin;
        DocumentPaginator m_Paginator;
        Typeface m_Typeface;
        string m_DocumentTitle;
        string m_DocumentFooter;

        public DocumentPaginatorWrapper(DocumentPaginator paginator, Size pageSize, Size margin, string DocumentTitle, string DocumentFooter)
        {
            m_PageSize = pageSize;
            m_Margin = margin;
            m_Paginator = paginator;
            m_DocumentTitle = DocumentTitle;
            m_DocumentFooter = DocumentFooter;

            // The inner height loses one margin height, or two when a title is set, so the title
            // has room; e.g. a 800x1000 page with a 50x60 margin and a title gives the inner
            // paginator 700x880.
            int layers = 1;

            if (!string.IsNullOrWhiteSpace(DocumentTitle))
            {
                layers++;
            }

            m_Paginator.PageSize = new Size(m_PageSize.Width - margin.Width * 2,
                                            m_PageSize.Height - margin.Height * layers);
        }
        /// <summary>
        /// Shifts a page box by the margin so it matches the translated visual; an empty Rect is
        /// returned as is rather than offset.
        /// </summary>
        private Rect Move(Rect rect)
        {
            if (rect.IsEmpty)
            {
                return rect;
            }
            return new Rect(rect.Left + m_Margin.Width, rect.Top + m_Margin.Height, rect.Width, rect.Height);
        }
        /// <summary>
        /// RenderOpen starts a fresh drawing, so each call replaces whatever the visual held
        /// before. The typeface is created on first use and reused for every later call; text is
        /// black 14-unit Times New Roman, scaled to the visual's DPI.
        /// </summary>
        public void DrawFunction(DrawingVisual content, string drawContent, Point point)
        {
            using (DrawingContext ctx = content.RenderOpen())
            {

                if (m_Typeface == null)
                {

                    m_Typeface = new Typeface("Times New Roman");

                }

                FormattedText text = new FormattedText(drawContent,
                                                       System.Globalization.CultureInfo.CurrentCulture,
                                                       System.Windows.FlowDirection.LeftToRight,
                                                       m_Typeface,
                                                       14,
                                                       System.Windows.Media.Brushes.Black,
                                                       VisualTreeHelper.GetDpi(content).PixelsPerDip);

                ctx.DrawText(text, point);

            }
        }
        /// <summary>
        /// Text positions are in the content's frame before the margin translation; for an 800-wide
        /// page the title starts at x 300, the footer at 350 and the page number at 700. The
        /// title's y of -24 puts it above the content origin.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = m_Paginator.GetPage(pageNumber);
            ContainerVisual final = new ContainerVisual();
            ContainerVisual parent = new ContainerVisual();
            parent.Children.Add(page.Visual);
            final.Children.Add(parent);

            if (!string.IsNullOrWhiteSpace(m_DocumentTitle))
            {
                DrawingVisual HeaderVisual = new DrawingVisual();
                DrawFunction(HeaderVisual, m_DocumentTitle, new Point(m_PageSize.Width / 2 - 100, -24));
                final.Children.Add(HeaderVisual);
            }

            DrawingVisual visual = new DrawingVisual();
            DrawFunction(visual, "Page " + (pageNumber + 1).ToString(), new Point(m_PageSize.Width - 100, m_PageSize.Height - 65));
            final.Children.Add(visual);

            if (!string.IsNullOrWhiteSpace(m_DocumentFooter))
            {
                DrawingVisual FooterVisual = new DrawingVisual();
                DrawFunction(FooterVisual, m_DocumentFooter, new Point(m_PageSize.Width / 2 - 50, m_PageSize.Height - 65));
                final.Children.Add(FooterVisual);
            }

            final.Transform = new TranslateTransform(m_Margin.Width, m_Margin.Height);
            return new DocumentPage(
                final,
                m_PageSize,
                Move(page.BleedBox),
                Move(page.ContentBox));
        }

        public override bool IsPageCountValid
        {
            get { return m_Paginator.IsPageCountValid; }
        }
        public override int PageCount
        {
            get { return m_Paginator.PageCount; }
        }
        /// <summary>
        /// Reads and writes the inner paginator's size, which is the area left after margins, not
        /// the full page size given to the constructor.
        /// </summary>
        public override Size PageSize
        {
            get { return m_Paginator.PageSize; }
            set { m_Paginator.PageSize = value; }
        }
        public override IDocumentPaginatorSource Source
        {
            get { return m_Paginator.Source; }
        }
    }
}
