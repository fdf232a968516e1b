/*
 * A search runs as a rebuild plus increments: DoSearch stores the text in Name, switches the
 * search manager on and calls Refresh, which releases everything and then subscribes to the
 * manager's folder list and to each listed folder's Resources. Added folders or icons are matched
 * and appended on the spot, while any other change rebuilds the whole result. Dispose ends with
 * the same release, so no handler is left on the shared manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace XamlIconViewer.DL
{
  /// <summary>
  /// One search: lists the icons of the search manager's folders whose names contain the searched
  /// text, ignoring case, and follows those folders while they load.
  /// </summary>
  class SearchItem : NodeItem
  {
    ObservableCollection<ResourceItem> resources = new ObservableCollection<ResourceItem>();
    List<FolderItem> folders = new List<FolderItem>();

    public ObservableCollection<ResourceItem> Resources
    {
      get { return resources; }
    }

    public void DoSearch(string text)
    {
      Name = text;
      SearchManager.Default.Enable();
      Refresh();
    }

    /// <summary>
    /// Name must already hold the text, as DoSearch ensures, because IndexOf throws on a null Name.
    /// </summary>
    public void Refresh()
    {
      // Unhooking before hooking leaves one handler per source; skipping it would list every later
      // icon once per Refresh.
      Release();
      SearchManager.Default.NotifyList.CollectionChanged += NotifyList_CollectionChanged;
      foreach (FolderItem folder in SearchManager.Default.NotifyList)
        Watch(folder);
    }

    void Watch(FolderItem folder)
    {
      folders.Add(folder);
      folder.Resources.CollectionChanged += Folder_CollectionChanged;
      AddMatches(folder.Resources);
    }

    void AddMatches(IList items)
    {
      foreach (ResourceItem item in items)
      {
        // "NEEDLE" matches "NeedleOne" and "needleTwo" but not "Hay"; an empty Name matches every
        // icon.
        if (item.Name.IndexOf(Name, StringComparison.CurrentCultureIgnoreCase) >= 0)
          resources.Add(item);
      }
    }

    void NotifyList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Add)
      {
        foreach (FolderItem folder in e.NewItems)
          Watch(folder);
      }
      else
        Refresh();
    }

    void Folder_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Add)
        AddMatches(e.NewItems);
      else
        Refresh();
    }

    /// <summary>
    /// Unhooks from the folders and the search manager and empties the result.
    /// </summary>
    void Release()
    {
      SearchManager.Default.NotifyList.CollectionChanged -= NotifyList_CollectionChanged;
      foreach (FolderItem folder in folders)
        folder.Resources.CollectionChanged -= Folder_CollectionChanged;
      folders.Clear();
      resources.Clear();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Release();
      base.Dispose(disposing);
    }
  }
}
