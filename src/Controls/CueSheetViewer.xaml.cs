using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using Serilog;

namespace DanceWizard.Controls
{
    /// <summary>
    /// Shows the cue sheet file named by CueSheet: text and RTF files as a document, XPS files in a
    /// document viewer, pictures as an image; other kinds of files are named as not displayable.
    /// </summary>
    public partial class CueSheetViewer : UserControl
    {
        private XpsDocument XpsDocument;

        [Description("Path of the cue sheet file to show, or null."), Category("CueSheetViewer"), DefaultValue(null)]
        public string CueSheet
        {
            get { return (string)GetValue(CueSheetProperty); }
            set { SetValue(CueSheetProperty, value); }
        }

        public static readonly DependencyProperty CueSheetProperty =
            DependencyProperty.Register("CueSheet", typeof(string), typeof(CueSheetViewer), new UIPropertyMetadata(null, CueSheetChanged));

        private static void CueSheetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CueSheetViewer)d).ShowCueSheet();
        }

        public CueSheetViewer()
        {
            InitializeComponent();
            ShowCueSheet();
        }

        //==  ShowCueSheet  ========================================================
        /// <summary> Shows the cue sheet file in the viewer that suits its kind </summary>
        //==========================================================================
        private void ShowCueSheet()
        {
            TextViewer.Visibility = Visibility.Collapsed;
            XpsViewer.Visibility = Visibility.Collapsed;
            ImageViewer.Visibility = Visibility.Collapsed;
            MessageText.Visibility = Visibility.Collapsed;
            TextViewer.Document = new FlowDocument();
            XpsViewer.Document = null;
            CueSheetImage.Source = null;
            if (XpsDocument != null)
            {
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

            try
            {
                switch (Path.GetExtension(fileName).ToLowerInvariant())
                {
                    case ".rtf":
                        LoadText(fileName, DataFormats.Rtf);
                        break;

                    case ".txt":
                        LoadText(fileName, DataFormats.Text);
                        break;

                    case ".xps":
                        XpsDocument = new XpsDocument(fileName, FileAccess.Read);
                        XpsViewer.Document = XpsDocument.GetFixedDocumentSequence();
                        XpsViewer.Visibility = Visibility.Visible;
                        break;

                    case ".bmp":
                    case ".gif":
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                    case ".tif":
                    case ".tiff":
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.UriSource = new Uri(fileName);
                        image.EndInit();
                        CueSheetImage.Source = image;
                        ImageViewer.Visibility = Visibility.Visible;
                        break;

                    default:
                        ShowMessage("Cannot display " + Path.GetFileName(fileName));
                        break;
                }
            }
            catch (Exception exception)
            {
                Log.Warning("CueSheetViewer: File: {File} Exception: {Ex}", fileName, exception.Message);
                ShowMessage("Cannot display " + Path.GetFileName(fileName));
            }
        }

        private void LoadText(string fileName, string dataFormat)
        {
            FlowDocument document = new FlowDocument();
            TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
            using (FileStream stream = File.OpenRead(fileName))
            {
                range.Load(stream, dataFormat);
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
