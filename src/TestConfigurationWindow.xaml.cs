/*
 * Code-behind for a window defined in XAML; the constructor only calls InitializeComponent, which
 * loads the markup and connects its named elements.
 */
namespace DanceWizard
{
  #region Imports
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Resources;
  using System.Windows.Threading;
  using System.Windows.Media.Animation;
  using System.Windows.Controls.Primitives;
  using Microsoft.Win32;
  using NAudio.Wave;

  using RemoteControl;
  #endregion Imports

  /// <summary>
  /// Interaction logic for TestConfigurationWindow.xaml
  /// </summary>
  public partial class TestConfigurationWindow : Window
  {
    public TestConfigurationWindow()
    {
      InitializeComponent();
    }
  }
}
