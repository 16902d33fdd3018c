/*
 * Attached Filename and Keyword properties tag elements with a help file and topic, and a
 * class-wide Help command binding on FrameworkElement opens that file. When the command runs, each
 * value is looked up by climbing the visual tree from the element that raised it. A value set on a
 * container therefore applies to its descendants unless one of them sets its own. Registration
 * happens in the static constructor, so it takes effect only once Help is first used, such as when
 * one of its properties is set.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Serilog;

namespace DanceWizard
{
    public static class Help
    {
        public static readonly DependencyProperty FilenameProperty;
        public static readonly DependencyProperty KeywordProperty;

        static Help()
        {
            FilenameProperty = DependencyProperty.Register("Filename", typeof(string), typeof(Help));
            KeywordProperty = DependencyProperty.Register("Keyword", typeof(string), typeof(Help));

            // Because the binding is on FrameworkElement, the Help command from any element
            // reaches Executed, whether or not a Filename is set anywhere.
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                new CommandBinding(ApplicationCommands.Help, Executed, CanExecute));
        }

        public static string GetFilename(DependencyObject d)
        {
            return (string)d.GetValue(FilenameProperty);
        }

        public static void SetFilename(DependencyObject d, string value)
        {
            d.SetValue(FilenameProperty, value);
        }

        public static string GetKeyword(DependencyObject d)
        {
            return (string)d.GetValue(KeywordProperty);
        }

        public static void SetKeyword(DependencyObject d, string value)
        {
            d.SetValue(KeywordProperty, value);
        }

        private static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // The command is always enabled, and a missing filename is handled in Executed by
            // doing nothing.
            args.CanExecute = true;
        }

        private static void Executed(object sender, ExecutedRoutedEventArgs args)
        {
            // OriginalSource is the element that raised the command, not the element holding the
            // binding. If it is not a DependencyObject, source is null and no help opens.
            DependencyObject source = args.OriginalSource as DependencyObject;

            string filename = FindFilename(source);

            // If no element up the tree has a Filename, the command is ignored without any
            // message.
            if (filename != null)
            {
                string keyword = FindKeyword(source);

                try
                {
                    // The keyword search may stop at a different ancestor than the filename search
                    // did, for example a Keyword on a button and a Filename on its window.
                    if (!string.IsNullOrWhiteSpace(keyword))
                    {
                        Log.Debug("InvokeHelp: {Keyword}", keyword);
                        System.Windows.Forms.Help.ShowHelp(null, filename, keyword);
                    }
                    else
                    {
                        Log.Debug("InvokeHelp: No keyword");
                        System.Windows.Forms.Help.ShowHelp(null, filename);
                    }

                    Utility.SetWindowIcon("DanceWizard Help", Utility.GetApplicationIcon());
                }
                catch (Exception exception)
                {
                    Log.Error("HelpProvider: Help invocation failed {@Exception}", exception);
                    // Failures are logged and shown in a dialog instead of escaping the command
                    // handler.
                    Controls.CustomDialogBox.ShowDialog("Unable to Open Help", CustomDialogButton.OK,
                        "Opening help topic failed", exception.Message, null, null, false);
                }
            }
        }

        private static string FindFilename(DependencyObject sender)
        {
            if (sender != null)
            {
                string filename = GetFilename(sender);

                if (!string.IsNullOrWhiteSpace(filename))
                {
                    return filename;
                }
                else
                {
                    // Empty or whitespace values count as unset, so the search moves to the
                    // parent. It ends at the root, where GetParent returns null.
                    return FindFilename(VisualTreeHelper.GetParent(sender));
                }
            }

            return null;
        }

        private static string FindKeyword(DependencyObject sender)
        {
            if (sender != null)
            {
                string keyword = GetKeyword(sender);

                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    return keyword;
                }
                else
                {
                    return FindKeyword(VisualTreeHelper.GetParent(sender));
                }
            }

            return null;
        }
    }
}
