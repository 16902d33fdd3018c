/*
 * Extends the WinForms rich text box with font scaling, range coloring, pixel scrolling and
 * nestable redraw suppression, working through selection changes and window messages.
 * ModifyFontSize brackets its per-character selection walk with SuspendDrawing and ResumeDrawing,
 * which must be paired because they share one nesting counter. Double-clicks are taken in WndProc
 * and reported to data binding through SelectedTextOffset.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DanceWizard.Controls
{
    public class CustomRichTextBox : RichTextBox, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Triggers event to notify others about property change in this class through DataBinding
        /// </summary>
        /// <param name="propertyName"></param>
        protected void Notify(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        public int SelectedTextOffset
        {
            get
            {
                return __SelectedTextOffset;
            }
            set
            {
                __SelectedTextOffset = value;
                Notify("SelectedTextOffset");
            }
        }

        private static int WM_LBUTTONDBLCLK = 0x0203;

        private int __SelectedTextOffset;

        /// <summary>
        /// Depth of nested SuspendDrawing calls; the redraw state changes only when this moves
        /// between 0 and 1.
        /// </summary>
        private int SuspendCount;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd,
                                                UInt32 Msg,
                                                IntPtr wParam,
                                                ref Point lParam);

        public CustomRichTextBox()
        {
            SuspendCount = 0;
        }

        /// <summary>
        /// Double-click messages are consumed: the caret position is recorded and base.WndProc is
        /// skipped, so the base control never handles them.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDBLCLK)
            {
                SelectedTextOffset = this.SelectionStart;
            }
            else
                base.WndProc(ref m);
        }

        /// <summary>
        /// Scales each character's font by (1 + percentage), keeping family and style, so 0.25
        /// turns a 12pt run into 15pt. Characters are selected one at a time and grouped into runs
        /// of equal font, and each run is resized by one SelectionFont assignment.
        /// </summary>
        public void ModifyFontSize(double percentage)
        {
            int start = 0;
            int count = 0;
            Font font = null;

            this.SuspendDrawing();

            // Each time selecting one position yields more than one character, i grows, which
            // extends the loop bound by one.
            for (int i = 0, j=0; j < (this.Text.Length + i); j++)
            {
                this.Select(j, 1);
                if (this.SelectedText.Length == 1)          // It isn't a CR/LF (2 cr/lf characters)
                {
                    if (font == null)
                    {
                        font = this.SelectionFont;
                        start = j;
                        count = 0;
                    }
                    // A font change resizes the finished run with its own font, then starts a new
                    // run at j.
                    if (font != null && !font.Equals(this.SelectionFont))
                    {
                        this.Select(start, count);
                        this.SelectionFont = new Font(font.FontFamily, font.Size * (float)(1+percentage), font.Style);
                        start = j;
                        count = 0;
                        this.Select(j, 1);              // Select back one character so that it is included in subsequent ones
                        font = this.SelectionFont;
                    }
                    count++;
                }
                else if (this.SelectedText.Length > 1)
                {
                    if (font != null && count > 0)    // Resize the characters accumulated before the CR/LF
                    {
                        this.Select(start, count);
                        this.SelectionFont = new Font(font.FontFamily, font.Size * (float)(1+percentage), font.Style);
                    }
                    font = null;
                    i++;
                }
            }

            // Handle last characters accumulated
            if (font != null  && count > 0)
            {
                this.Select(start, count);
                this.SelectionFont = new Font(font.FontFamily, font.Size * (float)(1+percentage), font.Style);
            }
            this.ResumeDrawing();
        }

        public void SetTextColor(int start, int length, System.Drawing.Color color)
        {
            this.Select(start, length);
            this.SelectionColor = color;
            this.DeselectAll();
        }

        /// <summary>
        /// Takes the pixel position of the line's first character, adds the Y that the first
        /// message writes into zeroPoint, and subtracts ratioDownFromTop of the height (a 400-pixel
        /// control at 0.25 subtracts 100). It then sends the result through the second message.
        /// </summary>
        public void ScrollLineIntoView(int lineNumber, double ratioDownFromTop)
        {
            var height = (int)(Height * ratioDownFromTop);
            var pt = GetPositionFromCharIndex(GetFirstCharIndexFromLine(lineNumber));
            var zeroPoint = new Point(0, 0);
            SendMessage(Handle, 0x04DD, IntPtr.Zero, ref zeroPoint);
            pt.X = 0;
            pt.Y += zeroPoint.Y - height;
            SendMessage(Handle, 0x04DE, IntPtr.Zero, ref pt);
        }

        /// <summary>
        /// Adds percentageOfHeight of the height to the Y read by the first message, so 0.5 on a
        /// 300-pixel control adds 150, and sends the point back.
        /// </summary>
        public void ScrollFixedPercentage(double percentageOfHeight)
        {
            var pt = new Point(0, 0);
            SendMessage(Handle, 0x04DD, IntPtr.Zero, ref pt);
            pt.Y += (int)(Height * percentageOfHeight);
            SendMessage(Handle, 0x04DE, IntPtr.Zero, ref pt);
        }

        public void SuspendDrawing()
        {
            // The post-increment tests the old depth, so only the outermost call turns redraw off;
            // the Point only fills the shared SendMessage signature.
            if (SuspendCount++ == 0 )
            {
                Point pt = new Point();
                IntPtr zero = (IntPtr)0;
                SendMessage(this.Handle, 0xb, zero, ref pt);           // WM_SETREDRAW
            }
        }

        public void ResumeDrawing()
        {
            if (--SuspendCount == 0)
            {
                Point pt = new Point();
                IntPtr one = (IntPtr)1;
                SendMessage(this.Handle, 0xb, one, ref pt);
                this.Invalidate();
            }
        }
    }
}
