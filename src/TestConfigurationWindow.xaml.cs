namespace DanceWizard
{
  #region Imports
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Resources;
  using System.Windows.Threading;
  using System.Windows.Media.Animation;
  using System.Windows.Controls.Primitives;
  using System.Management;
  using Microsoft.Win32;
  using Ookii.Dialogs.Wpf;
  using NAudio.Wave;
  using SoundTouch.NAudioSupport;

  using RemoteControl;
  #endregion Imports

  /// <summary>
  /// Interaction logic for TestConfigurationWindow.xaml
  /// </summary>
  public partial class TestConfigurationWindow : Window
  {
    public TestConfigurationWindow()
    {
    }
  }
}
