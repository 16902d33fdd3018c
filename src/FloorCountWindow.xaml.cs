/*
 * Window that keeps the Dance it was given and a head count that starts at zero. It is its own
 * DataContext so bindings can reach HeadCount, Dance and a close command that is always enabled.
 */
using System.Windows;

namespace DanceWizard
{
    public partial class FloorCountWindow : Window
    {
        public AppContext AppContext => App.AppContext;

        public int HeadCount { get; set; }

        public OperationCommand CloseCommand { get; private set; }

        public Dance Dance { get; set; }

        public FloorCountWindow(Dance dance)
        {
            InitializeComponent();

            DataContext = this;
            Dance = dance;

            CloseCommand = new OperationCommand(CloseWindow, (o) => true);

            HeadCount = 0;
            // Setting the text box to match HeadCount and selecting all of it means typing
            // replaces the zero once the box has focus.
            HeadCountTextBox.Text = "0";
            HeadCountTextBox.SelectAll();
        }

        private void CloseWindow(object source)
        {
            Close();
        }
    }
}
