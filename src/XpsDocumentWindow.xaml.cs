/*
 * Shows a document file in a fixed-document viewer. If the file is absent or yields no pages, it
 * falls back to an RTF file at the same path with the extension changed. The constructor does all
 * the loading; when it hands off to a RichTextDocumentWindow, it hides itself and closes once that
 * window closes. On close it saves the window configuration and releases the open XPS package.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

using Serilog;

using DanceWizard.Controls;

namespace DanceWizard
{
    /// <summary>
    /// Interaction logic for XpsDocumentWindow.xaml
    /// </summary>
    public partial class XpsDocumentWindow : Window
    {
        private AppContext AppContext => App.AppContext;

        public WindowConfiguration WindowConfiguration { get; set; }

        // Kept open until the window closes: the viewer reads the pages from it as they are shown
        private XpsDocument? xpsDocument;

        public XpsDocumentWindow(string title, string xpsFile)
        {
            InitializeComponent();

            DataContext = this;

            Title = title;
            Closed += XpsDocumentWindow_Closed;

            // The configuration key is the title with spaces removed plus "Window", so "Dance
            // Steps" gives "DanceStepsWindow"; 1000 and 800 are passed as the default size.
            WindowConfiguration = new WindowConfiguration(title.Replace(" ", "") + "Window", 1000d, 800d, double.NaN, double.NaN, WindowState.Normal);

            if (File.Exists(xpsFile))
            {
                try
                {
                    // Opened read-only; a failure here or while reading the page sequence lands in
                    // the catch below.
                    xpsDocument = new(xpsFile, FileAccess.Read);

                    DocViewer.Document = xpsDocument.GetFixedDocumentSequence();
                }
                catch (Exception xpsException)
                {
                    Log.Warning("{Title}: File: {File} Exception: {Ex}", Title, xpsFile, xpsException.Message);

                    // The exception may come after the viewer already has a document, so it is
                    // only treated as a failure when there is no paginator, its page count is not
                    // yet valid, or it reports zero pages.
                    if (DocViewer.Document?.DocumentPaginator == null
                        || !DocViewer.Document.DocumentPaginator.IsPageCountValid
                        || DocViewer.Document.DocumentPaginator.PageCount == 0)
                    {
                        // Try RTF last, as FlowDocumentScrollviewer just silently fails if it can't render the file
                        string rtfFile = Path.ChangeExtension(xpsFile, "rtf");

                        if (File.Exists(rtfFile))
                        {
                            Log.Information("{Title}: Falling back to Rtf File: {File}", Title, rtfFile);

                            RichTextDocumentWindow xpsRtfDocument = new(title, rtfFile);
                            xpsRtfDocument.Closed += RtfViewer_Closed;
                            // Hidden rather than closed so that RtfViewer_Closed can close it
                            // later, which runs XpsDocumentWindow_Closed and saves the
                            // configuration.
                            Visibility = Visibility.Hidden;

                            Utility.RaiseWindowToTop(xpsRtfDocument);
                        }
                        else
                        {
                            Log.Information("{Title}: File: {File} doesn't exist", Title, rtfFile);

                            CustomDialogBox.ShowDialog(
                                    "Document Display Blocked by Windows",
                                    CustomDialogButton.OK,
                                    @$"Display of document {Path.GetFileName(xpsFile)} is failing due to a December 2022 Microsoft security update.",
                                    @$"There is no reasonable work-around at the present time.");
                        }
                    }
                    else
                    {
                        // The paginator still produced pages despite the exception, so the XPS
                        // view stays.
                        Log.Information("{Title}: File: {File} Paginator has {Count} pages", Title, xpsFile, DocViewer.Document.DocumentPaginator.PageCount);
                    }
                }

                // Fit to height shows just one page wide maximum
                DocViewer.FitToHeight();
            }
            else
            {
                // Try RTF last, as FlowDocumentScrollviewer just silently fails if it can't render the file
                string rtfFile = Path.ChangeExtension(xpsFile, "rtf");

                // Same fallback as in the catch, used here when the XPS file itself is absent.
                if (File.Exists(rtfFile))
                {
                    Log.Information("{Title}: Falling back to Rtf File: {File}", Title, rtfFile);

                    RichTextDocumentWindow xpsRtfDocument = new(title, rtfFile);
                    xpsRtfDocument.Closed += RtfViewer_Closed;
                    Visibility = Visibility.Hidden;

                    Utility.RaiseWindowToTop(xpsRtfDocument);
                }
                else
                {
                    // Logged with the XPS path, since neither the XPS nor the RTF file was found.
                    Log.Information("{Title}: File: {File} doesn't exist", Title, xpsFile);

                    CustomDialogBox.ShowDialog(
                            "Document Not Found",
                            CustomDialogButton.OK,
                            $"{Path.GetFileName(xpsFile)} is missing from the installation.");
                }
            }
        }

        /// <summary>
        /// Ties this hidden window's lifetime to the RTF window, so it does not linger after that
        /// one closes.
        /// </summary>
        private void RtfViewer_Closed(object? sender, EventArgs e)
        {
            Close();
        }

        private void XpsDocumentWindow_Closed(object? sender, EventArgs e)
        {
            WindowConfiguration.Save();
            // Null when the file was missing or opening it threw; otherwise this releases the
            // package the viewer was reading pages from.
            xpsDocument?.Close();
        }
    }
}
