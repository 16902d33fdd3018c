/*
 * Shows one cue sheet file in one of four views: a rich text viewer, an XPS document viewer, a
 * WebView2 browser, or a message text. The constructor and the CueSheet property's change callback
 * both call ShowCueSheet. ShowCueSheet first collapses all the views and closes any open XPS
 * document, then picks a view from the file's extension. A missing name, a missing file, or any
 * exception while loading ends with only the message visible.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using Microsoft.Web.WebView2.Wpf;
using Serilog;

namespace DanceWizard.Controls
{
    /// <summary>
    /// Shows the cue sheet file named by CueSheet: RTF files as a document, XPS files in a document viewer,
    /// the others (PDF, text, pictures ...) in the WebView2 browser control, as Edge shows them.
    /// </summary>
    public partial class CueSheetViewer : UserControl
    {
        /// <summary>
        /// The open XPS package whose document sequence XpsViewer shows. It is kept so that
        /// ShowCueSheet can close it, and release the file, when another cue sheet replaces it.
        /// </summary>
        private XpsDocument XpsDocument;

        [Description("Path of the cue sheet file to show, or null."), Category("CueSheetViewer"), DefaultValue(null)]
        public string CueSheet
        {
            get { return (string)GetValue(CueSheetProperty); }
            set { SetValue(CueSheetProperty, value); }
        }

        /// <summary>
        /// The change callback reloads the view each time the path changes, whether it is set in
        /// XAML, by a binding, or in code.
        /// </summary>
        public static readonly DependencyProperty CueSheetProperty =
            DependencyProperty.Register("CueSheet", typeof(string), typeof(CueSheetViewer), new UIPropertyMetadata(null, CueSheetChanged));

        private static void CueSheetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CueSheetViewer)d).ShowCueSheet();
        }

        public CueSheetViewer()
        {
            // The creation properties must be set before the WebView2 control creates its core,
            // and that happens at the latest when Source is first set. They are therefore assigned
            // before the ShowCueSheet call below can set Source.
            InitializeComponent();
            // The browser keeps its data with DanceWizard's temporary files, not beside the program
            DocumentBrowser.CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = Path.Combine(App.AppContext.UnpackDirectoryPath, "WebView2") };
            // With no cue sheet set yet, this shows the "No cue sheet" message instead of an empty
            // control.
            ShowCueSheet();
        }

        //==  ShowCueSheet  ========================================================
        /// <summary> Shows the cue sheet file in the viewer that suits its kind </summary>
        //==========================================================================
        private void ShowCueSheet()
        {
            // Every view is reset so that the view of the previous cue sheet cannot stay visible
            // beside, or instead of, the new one.
            TextViewer.Visibility = Visibility.Collapsed;
            XpsViewer.Visibility = Visibility.Collapsed;
            DocumentBrowser.Visibility = Visibility.Collapsed;
            MessageText.Visibility = Visibility.Collapsed;
            TextViewer.Document = new FlowDocument();
            XpsViewer.Document = null;
            if (XpsDocument != null)
            {
                // Closing the previous package releases its file before another file is opened.
                XpsDocument.Close();
                XpsDocument = null;
            }

            string fileName = CueSheet;
            if (String.IsNullOrWhiteSpace(fileName))
            {
                ShowMessage("No cue sheet");
                return;
            }
            if (!File.Exists(fileName))
            {
                ShowMessage("Cue sheet " + fileName + " not found");
                return;
            }

            // A damaged RTF or XPS file, or a path that cannot form a Uri, is caught below. In
            // that case only the message view is shown.
            try
            {
                switch (Path.GetExtension(fileName).ToLowerInvariant())
                {
                    case ".rtf":
                        LoadRtf(fileName);
                        break;

                    case ".xps":
                        XpsDocument = new XpsDocument(fileName, FileAccess.Read);
                        XpsViewer.Document = XpsDocument.GetFixedDocumentSequence();
                        XpsViewer.Visibility = Visibility.Visible;
                        break;

                    default:
                        // An absolute path gives a file URI, so the browser opens it as a local
                        // file. A relative path makes the Uri constructor throw, and the catch
                        // below handles it.
                        DocumentBrowser.Source = new Uri(fileName);
                        DocumentBrowser.Visibility = Visibility.Visible;
                        break;
                }
            }
            catch (Exception exception)
            {
                Log.Warning("CueSheetViewer: File: {File} Exception: {Ex}", fileName, exception.Message);
                ShowMessage("Cannot display " + Path.GetFileName(fileName));
            }
        }

        /// <summary>
        /// Reads the RTF into a new FlowDocument through a TextRange over the whole empty document.
        /// The viewer gets the document only after it has loaded, so a failed load leaves the empty
        /// document set by ShowCueSheet.
        /// </summary>
        private void LoadRtf(string fileName)
        {
            FlowDocument document = new FlowDocument();
            TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
            using (FileStream stream = File.OpenRead(fileName))
            {
                range.Load(stream, DataFormats.Rtf);
            }
            TextViewer.Document = document;
            TextViewer.Visibility = Visibility.Visible;
        }

        private void ShowMessage(string message)
        {
            MessageText.Text = message;
            MessageText.Visibility = Visibility.Visible;
        }
    }
}
