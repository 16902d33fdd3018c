/*
 * Static helpers build RTF fragments: converting inches to twips, writing the font-size control
 * word, and escaping RTF's reserved characters.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DanceWizard
{
    public class RtfUtility
    {
        public static int InchesToTwips(double inches)
        {
            return (int)(inches * 1440);
        }

        // The size is in points so it's actually half points.
        public static string EncodeFontSize(int size)
        {
            // For size 12 this yields "\fs24 ", and the trailing space ends the control word.
            return "\\fs" + (2 * size).ToString() + " ";
        }

        public static string EncodeText(string text)
        {
            return text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
        }
    }
}
