/*
 * Restores a window's size, position and state from the application-wide settings stored under the
 * window's name, and writes them back on Save. The constructor reads each value with a
 * caller-supplied default. It then pulls the top-left corner back onto the primary screen unless
 * the window is maximized. The Current properties raise PropertyChanged on change, so Save
 * persists whatever values they last received.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

using Microsoft.Win32;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
    public class WindowConfiguration : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

        /// <summary>
        /// Used as the settings section name, so two instances with the same name read and write
        /// the same stored values.
        /// </summary>
        private string WindowName { get; set; }
        public Settings Settings { get => App.Settings; }

        private WindowState __CurrentWindowState;
        private double __CurrentWidth;
        private double __CurrentHeight;
        private double __CurrentTop;
        private double __CurrentLeft;


        // -----------------------------------------------------------------
        public WindowState CurrentWindowState
        {
            get => __CurrentWindowState;
            set
            {
                if (value != __CurrentWindowState)
                {
                    __CurrentWindowState = value;
                    Notify("CurrentWindowState");
                }
            }
        }
        /// <summary>
        /// Because NaN != NaN is true, assigning NaN always fires Notify, even when the value is
        /// already NaN.
        /// </summary>
        public double CurrentWidth { get => __CurrentWidth; set { if (value != __CurrentWidth) { __CurrentWidth = value; Notify("CurrentWidth"); } } }
        public double CurrentHeight { get => __CurrentHeight; set { if (value != __CurrentHeight) { __CurrentHeight = value; Notify("CurrentHeight"); } }}
        public double CurrentTop { get => __CurrentTop; set { if (value != __CurrentTop) { __CurrentTop = value; Notify("CurrentTop"); } } }
        public double CurrentLeft { get => __CurrentLeft; set { if (value != __CurrentLeft) { __CurrentLeft = value; Notify("CurrentLeft"); } } }
        
        /// <summary>
        /// Top and Left fall back to NaN when neither a stored value nor an explicit default
        /// exists.
        /// </summary>
        public WindowConfiguration(string windowName, double defaultWidth, double defaultHeight, double defaultTop = double.NaN, double defaultLeft = double.NaN, WindowState defaultWindowState = WindowState.Normal)
        {
            this.WindowName = windowName;
            this.CurrentWidth = this.Settings.GetValue(this.WindowName, "Width", defaultWidth);
            this.CurrentHeight = this.Settings.GetValue(this.WindowName, "Height", defaultHeight);
            this.CurrentTop = this.Settings.GetValue(this.WindowName, "Top", defaultTop);
            this.CurrentLeft = this.Settings.GetValue(this.WindowName, "Left", defaultLeft);
            try
            {
                // Parses case-insensitively. A stored name that is not a WindowState member makes
                // Enum.Parse throw, and the catch falls back to the default state.
                this.CurrentWindowState = (WindowState)Enum.Parse(typeof(WindowState), this.Settings.GetValue(this.WindowName, "WindowState", defaultWindowState.ToString()), true);
            }
            catch
            {
                this.CurrentWindowState = defaultWindowState;
            }
            // Logs the values as loaded, before clamping. F1 with the invariant culture gives one
            // decimal place and a dot separator.
            Log.Debug("{Window}: Size: {W} x {H} Top: {T} Left: {L} State: {S}", this.WindowName, this.CurrentWidth.ToString("F1", CultureInfo.InvariantCulture.NumberFormat), this.CurrentHeight.ToString("F1", CultureInfo.InvariantCulture.NumberFormat), this.CurrentTop.ToString("F1", CultureInfo.InvariantCulture.NumberFormat), this.CurrentLeft.ToString("F1", CultureInfo.InvariantCulture.NumberFormat), this.CurrentWindowState);

            // Make sure window is completely on screen
            if (this.CurrentWindowState != WindowState.Maximized)
            {
                // The clamp keeps at least 200 units from the top-left corner on screen. With a
                // 1080-high screen, a stored Top of 1000 becomes 880 and -50 becomes 0. A NaN Top
                // fails both comparisons and stays NaN.
                if (CurrentTop < 0)
                {
                    CurrentTop = 0;
                }
                else if (CurrentTop + 200 > SystemParameters.PrimaryScreenHeight)
                {
                    CurrentTop = SystemParameters.PrimaryScreenHeight - 200;
                }

                // The same rule applies horizontally: on a 1920-wide screen, a Left of 1800
                // becomes 1720.
                if (CurrentLeft < 0)
                {
                    CurrentLeft = 0;
                }
                else if (CurrentLeft + 200 > SystemParameters.PrimaryScreenWidth)
                {
                    CurrentLeft = SystemParameters.PrimaryScreenWidth - 200;
                }
            }



        }
        // Keep the window configuration in the settings up-to-date so it gets saved properly
        public void Save()
        {
            Log.Debug("{Window}: Size: {W} x {H} Top: {T} Left: {L} State: {S}", this.WindowName, this.CurrentWidth.ToString("F1", CultureInfo.InvariantCulture.NumberFormat), this.CurrentHeight.ToString("F1", CultureInfo.InvariantCulture.NumberFormat), this.CurrentTop.ToString("F1", CultureInfo.InvariantCulture.NumberFormat), this.CurrentLeft.ToString("F1", CultureInfo.InvariantCulture.NumberFormat), this.CurrentWindowState);
            // A minimized window skips saving entirely. The settings keep the values they already
            // held, so the window never reopens minimized with its minimized geometry.
            if (this.CurrentWindowState != WindowState.Minimized)
            {
                this.Settings.SetValue(this.WindowName, "Width", this.CurrentWidth);
                this.Settings.SetValue(this.WindowName, "Height", this.CurrentHeight);
                this.Settings.SetValue(this.WindowName, "Top", this.CurrentTop);
                this.Settings.SetValue(this.WindowName, "Left", this.CurrentLeft);
                this.Settings.SetValue(this.WindowName, "WindowState", this.CurrentWindowState.ToString());
            }

        }
    }
}
