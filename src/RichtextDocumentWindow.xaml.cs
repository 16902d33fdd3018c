/*
 * Shows an RTF file in a window whose size and position are remembered under a key built from the
 * title. It loads the file into the RtfBox control with inner margins. If the file is missing, the
 * box shows a 14-point "not found" message instead. The configuration is saved when the window
 * closes.
 */
using System;
using System.Windows;
using System.IO;
using System.Drawing;

namespace DanceWizard
{
    public partial class RichTextDocumentWindow : Window
    {
        private AppContext AppContext => App.AppContext;
        public WindowConfiguration WindowConfiguration { get; set; }

        public RichTextDocumentWindow(string title, string rtfFile)
        {
            InitializeComponent();
            DataContext = this;
            Title = title;
            Closed += RichTextDocumentWindow_Closed;

            // Spaces are removed from the title to form the configuration key, so "About Box"
            // would be stored as "AboutBoxWindow".
            WindowConfiguration = new WindowConfiguration(title.Replace(" ", "") + "Window", 1000, 800, double.NaN, double.NaN, WindowState.Normal);

            const int leftmargin = 30;
            const int rightmargin = 30;
            const int initialmargin = 20;

            // Arguments are in left, top, right, bottom order: 30, 20, 30 and 0. A zero bottom
            // leaves that edge where the control has it.
            RtfBox.SetInnerMargins(leftmargin, initialmargin, rightmargin, 0);

            if (File.Exists(rtfFile))
            {
                RtfBox.LoadFile(rtfFile);
            }
            else
            {
                RtfBox.Text = Utility.UppercaseFirst(title) + " file " + rtfFile + " not found";
                // Selecting everything lets one SelectionFont assignment resize the whole message
                // to 14 points in the current font family, before the selection is cleared.
                RtfBox.SelectAll();
                RtfBox.SelectionFont = new Font(RtfBox.SelectionFont.FontFamily, 14, System.Drawing.FontStyle.Regular);
                RtfBox.DeselectAll();
            }
        }

        private void RichTextDocumentWindow_Closed(object sender, EventArgs e)
        {
            WindowConfiguration.Save();
        }
    }
}
