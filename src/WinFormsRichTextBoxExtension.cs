/*
 * Adds inner-margin support to a Windows Forms RichTextBox. It reads the control's formatting
 * rectangle with EM_GETRECT, moves each edge that has a positive margin inward from the client
 * rectangle, and writes it back with EM_SETRECTNP, which does not repaint. A border line is drawn
 * on the control for each changed edge. Margins holds the four sides plus a Columns pair that is
 * checked for negatives.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SystemFonts = System.Drawing.SystemFonts;

namespace DanceWizard
{
    public struct Columns
    {
        public int Left;
        public int Right;

        public Columns(int left, int right)
        {
            Left = left;
            Right = right;
        }
    }

    public struct Margins
    {
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
        public Columns Columns;

        /// <summary>
        /// The parameter order is left, right, top, bottom, unlike the extension overload, which
        /// takes left, top, right, bottom.
        /// </summary>
        public Margins(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
            Columns = new Columns(0, 0);
        }
    }

    public static class WinFormsRichTextBoxExtensions
    {
        private const uint EmGetRect = 0x00B2;
        private const uint EmSetRectNoPaint = 0x00B4;

        public static void SetInnerMargins(this RichTextBox richTextBox, int left, int top, int right, int bottom)
        {
            richTextBox.SetInnerMargins(new Margins(left, right, top, bottom));
        }

        /// <summary>
        /// Any negative value makes the whole call do nothing. A zero margin keeps that edge from
        /// the current formatting rectangle and draws no line for it.
        /// </summary>
        public static void SetInnerMargins(this RichTextBox richTextBox, Margins margins)
        {
            if (margins.Left < 0 ||
                margins.Right < 0 ||
                margins.Top < 0 ||
                margins.Bottom < 0 ||
                margins.Columns.Left < 0 ||
                margins.Columns.Right < 0) return;

            var richTextRectangle = new RECT();
            var richTextBoxRectangle = richTextBox.ClientRectangle;
            using var graphics = richTextBox.CreateGraphics();

            SendMessageRefRect(richTextBox.Handle, EmGetRect, 0, ref richTextRectangle);

            using var borderPen = new Pen(SystemColors.ControlDark);

            // For example, with a client width of 500 and margins of 30, Left becomes 30 and Right
            // 470. The border lines go one pixel outside, at x = 29 and x = 471.
            if (margins.Left > 0)
            {
                richTextRectangle.Left = richTextBoxRectangle.Left + margins.Left;
                graphics.DrawLine(borderPen, richTextRectangle.Left - 1, 0, richTextRectangle.Left - 1, richTextBoxRectangle.Height);
            }

            if (margins.Right > 0)
            {
                richTextRectangle.Right = richTextBoxRectangle.Right - margins.Right;
                graphics.DrawLine(borderPen, richTextRectangle.Right + 1, 0, richTextRectangle.Right + 1, richTextBoxRectangle.Height);
            }

            if (margins.Top > 0)
            {
                richTextRectangle.Top = richTextBoxRectangle.Top + margins.Top;
                graphics.DrawLine(borderPen, 0, richTextRectangle.Top - 1, richTextBoxRectangle.Width, richTextRectangle.Top - 1);
            }

            if (margins.Bottom > 0)
            {
                richTextRectangle.Bottom = richTextBoxRectangle.Bottom - margins.Bottom;
                graphics.DrawLine(borderPen, 0, richTextRectangle.Bottom + 1, richTextBoxRectangle.Width, richTextRectangle.Bottom + 1);
            }

            // The adjusted rectangle is sent back with the no-repaint message, so the text area
            // changes without a redraw here.
            SendMessageRefRect(richTextBox.Handle, EmSetRectNoPaint, 0, ref richTextRectangle);
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessageRefRect(IntPtr windowHandle, uint message, int wordParam, ref RECT rectangle);
    }
}
