using System.Windows.Controls;

namespace DanceWizard.Controls
{
    // The date picker of the dance edit window (EditDanceWindow sets its BorderBrush and
    // DisplayDate when the release date changes).
    public class CustomDatePicker : DatePicker
    {
    }
}
