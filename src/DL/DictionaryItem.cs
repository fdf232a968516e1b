/*
 * Tracks a resource dictionary's resources, file name and prefix, along with a modified flag that
 * ShouldSave reads to decide whether the dictionary needs writing.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Specialized;
using System.Windows.Resources;
using System.Windows.Markup;

namespace XamlIconViewer.DL
{
  class DictionaryItem : NodeItem
  {
    /// <summary>
    /// This flag is read-only outside the class and defaults to true, so a newly created dictionary
    /// counts as modified until SetIsModified(false) is called.
    /// </summary>
    public static readonly DependencyPropertyKey IsModifiedPropertyKey =
      DependencyProperty.RegisterReadOnly("IsModified", typeof(bool), typeof(DictionaryItem)
        , new PropertyMetadata(true));

    public static readonly DependencyProperty PrefixProperty =
      DependencyProperty.Register("Prefix", typeof(string), typeof(DictionaryItem));

    string fileName;
    ObservableCollection<ResourceItem> resources;

    public DictionaryItem()
    {
      resources = new ObservableCollection<ResourceItem>();
      resources.CollectionChanged += new NotifyCollectionChangedEventHandler(resources_CollectionChanged);
      this.Prefix = Utils.ResourceItemPrefix;
    }
    /// <summary>
    /// Any add, remove, replace, move or reset on Resources marks the dictionary as modified.
    /// </summary>
    void resources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      SetValue(IsModifiedPropertyKey, true);
    }
    public bool IsModified { get { return (bool)GetValue(IsModifiedPropertyKey.DependencyProperty); } }
    public string Prefix { get { return (string)GetValue(PrefixProperty); } set { SetValue(PrefixProperty, value); } }
    public string FileName { get { return fileName; } set { fileName = value; } }
    public void SetIsModified(bool value)
    {
      SetValue(IsModifiedPropertyKey, value);
    }
    public ObservableCollection<ResourceItem> Resources
    {
      get { return resources; }
    }
    public bool ShouldSave()
    {
      if (!IsModified)
        return false;

      // An empty dictionary is saved only if it has a file name, so an emptied dictionary that has
      // a file name still gets written, while an empty one without a file name is skipped.
      if (this.resources.Count == 0)
      {
        if (string.IsNullOrEmpty(this.FileName))
          return false;

        return true;
      }
      else
        return true;
    }
  }
}
