using System.Windows;
using XamlIconViewer.DL;

namespace XamlIconViewer
{
  /// <summary>
  /// Interaction logic for DictionaryCard.xaml
  /// </summary>
  public partial class DictionaryCard : Window
  {
    public DictionaryCard()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Edits the dictionary's name and prefix on a copy, written back only on OK.
    /// </summary>
    internal static bool ShowDialog(Window owner, DictionaryItem dictionary)
    {
      CompactDictionaryItem copy = CompactDictionaryItem.FromDictionary(dictionary);
      DictionaryCard card = new DictionaryCard() { Owner = owner, DataContext = copy };
      if (card.ShowDialog() != true)
        return false;

      CompactDictionaryItem.SaveTo(copy, dictionary);
      return true;
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }
  }
}
