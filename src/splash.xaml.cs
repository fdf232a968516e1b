using System.Windows;
using System.Windows.Controls;

namespace XamlIconViewer
{
  /// <summary>
  /// Interaction logic for splash.xaml
  /// </summary>
  public partial class Splash : Window
  {
    /// <summary>
    /// Splash window shown during start-up.
    /// </summary>
    public Splash()
    {
      InitializeComponent();
    }
  }
}
