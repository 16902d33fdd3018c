/*
 * Extension method that returns an enum value's DescriptionAttribute text, or the value's name
 * when the field has no such attribute.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Serilog;

namespace DanceWizard
{
    public static class EnumExtensions
    {
        public static string Description(this Enum e)
        {
            // Looks up the field named by the value and takes its first DescriptionAttribute.
            return (e.GetType().GetField(e.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false).FirstOrDefault() as System.ComponentModel.DescriptionAttribute)?.Description ?? e.ToString();
        }
    }
}
