/*
 * Shows the current playlist in its own window, with the window bound to itself so the XAML can
 * bind these properties. The playlist column layout is read from and written to Settings under the
 * "EditPlaylistWindow" section. The window's size and position are kept in a WindowConfiguration
 * that is created in the constructor and saved when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Serilog;

namespace DanceWizard
{
    // The Edit Playlist window shows the current playlist in a window of its own.

    public partial class EditPlaylistWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property, or does nothing when no handler is
        /// attached.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged implementation

        // Window properties

        public WindowConfiguration WindowConfiguration { get; set; }

        public Settings Settings { get { return App.Settings; } }
        public AppContext AppContext { get { return App.AppContext; } }

        // Column information

        public string Playlist_ColumnLayout
        {
            get
            {
                // The default string is passed to GetValue for the case where no layout has been
                // stored yet.
                return Settings.GetValue("EditPlaylistWindow", "PlaylistColumnLayout", "Dance:200,Rhythm:80,Phase:50,Elapsed:80");
            }
            set
            {
                Settings.SetValue("EditPlaylistWindow", "PlaylistColumnLayout", value);
            }
        }

        public EditPlaylistWindow()
        {
            InitializeComponent();

            this.Closed += new System.EventHandler(EditPlaylistWindow_Closed);
            Log.Information("EditPlaylistWindow: Opened");

            // This is created before DataContext is set, so the bindings see it from the start.
            this.WindowConfiguration = new WindowConfiguration("EditPlaylistWindow", 600, 700, double.NaN, double.NaN, WindowState.Normal);

            // Last, once the properties that the XAML binds are set
            this.DataContext = this;
        }

        /// <summary>
        /// Saving here stores whatever size and position the window has when it closes.
        /// </summary>
        private void EditPlaylistWindow_Closed(object sender, EventArgs e)
        {
            this.WindowConfiguration.Save();
            Log.Information("EditPlaylistWindow: Closed");
        }
    }
}
