using System.Windows;

namespace XamlIconViewer
{
  /// <summary>
  /// Interaction logic for About.xaml; its button is the cancel button, which closes the dialog.
  /// </summary>
  public partial class About : Window
  {
    public About()
    {
      InitializeComponent();
    }
  }
}
