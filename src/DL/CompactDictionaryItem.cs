/*
 * Holds an editable copy of a dictionary's name and prefix. FromDictionary copies both out of a
 * DictionaryItem, and SaveTo writes them back onto it.
 */
using System.Windows;

namespace XamlIconViewer.DL
{
  class CompactDictionaryItem : NodeItem
  {
    public static readonly DependencyProperty PrefixProperty =
        DependencyProperty.Register("Prefix", typeof(string), typeof(CompactDictionaryItem));
    public string Prefix
    {
      get { return (string)GetValue(PrefixProperty); }
      set { SetValue(PrefixProperty, value); }
    }

    public static CompactDictionaryItem FromDictionary(DictionaryItem item)
    {
      return new CompactDictionaryItem() { Name = item.Name, Prefix = item.Prefix };
    }

    public static void SaveTo(CompactDictionaryItem source, DictionaryItem target)
    {
      if (target.Name != source.Name)
        target.Name = source.Name;

      // Only a prefix change marks the target as modified; a changed name is copied without
      // setting the flag.
      if (target.Prefix != source.Prefix)
      {
        target.Prefix = source.Prefix;
        target.SetIsModified(true);
      }
    }
  }
}
