/*
 * Builds a folder tree for browsing XAML files. Constructing a FolderItem lists its subdirectories
 * on a pool thread, then adds a child FolderItem for each one on the dispatcher; every child does
 * the same, so the whole tree below the root fills in. XAML files are listed only when search is
 * active or when Resources is first read. A folder that has any is added to the search notify list
 * and passed to Utils.GetResources. Dispose tears down the subtree.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;

namespace XamlIconViewer.DL
{
  class FolderItem : NodeItem
  {
    public static readonly DependencyProperty
        FolderNameProperty = DependencyProperty.Register("FolderName", typeof(string), typeof(FolderItem));

    /// <summary>
    /// The event starts signalled, so a FolderItem built with the parameterless constructor never
    /// blocks a waiter.
    /// </summary>
    private ManualResetEvent folderLoadingEvent = new ManualResetEvent(true);
    private ObservableCollection<FolderItem> folders = 
      new ObservableCollection<FolderItem>();
    private ObservableCollection<ResourceItem> resources =
      new ObservableCollection<ResourceItem>();
    private bool resourceLoaded;

    public FolderItem()
    { }
    public FolderItem(string folderName)
    {
      LoadFolder(folderName);
    }

    public ManualResetEvent FolderLoadingEvent
    {
      get { return folderLoadingEvent; }
    }

    protected virtual void LoadFolder(string folderName)
    {
      FolderName = folderName;

      Name = new DirectoryInfo(folderName).Name;

      Callback<string[]> callback = delegate(string[] names)
      {
        if (Disposed)
          return;

        // The list is cleared whether or not the listing succeeded, so a null names array leaves
        // the folder with no subfolders.
        Folders.Clear();
         
        if(names != null)
        foreach (string name in names)
        {
          if (Path.GetFileName(name).StartsWith("."))
            continue;

          DirectoryInfo dInfo = new DirectoryInfo(name);

          if (dInfo.Attributes.HasFlag(FileAttributes.System) ||
              dInfo.Attributes.HasFlag(FileAttributes.Temporary) ||
              dInfo.Attributes.HasFlag(FileAttributes.Offline))
            continue;

          Folders.Add(new FolderItem(name));
        }

        folderLoadingEvent.Set();
      };

      // Reset before the work is queued, so a wait that starts right after the constructor lasts
      // until the subfolders are in.
      folderLoadingEvent.Reset();
      ThreadPool.QueueUserWorkItem(delegate
      {
        string[] names = null;

        // Any failure to list, such as a missing or unreadable folder, is swallowed and leaves
        // names null; the finally block still posts the callback.
        try
        {
          names = Directory.GetDirectories(
            folderName,
            "*.*",
            SearchOption.TopDirectoryOnly);
        }
        catch { }
        finally
        {
          // The callback changes this object's collections, so it runs through its Dispatcher
          // instead of on the pool thread.
          Dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            callback
            , names);
        }
      });

      if (SearchManager.Default.Activated)
        OnResourcesNeeded();
    }

    protected virtual void OnResourcesNeeded()
    {
      LoadResources();
	}

    public void ResourcesNeeded()
    {
      OnResourcesNeeded();
    }
    
    protected virtual void LoadResources()
    {
      if (resourceLoaded)
        return;

      // The flag is set before the work is queued, so repeated calls, including those from the
      // Resources getter, list the files only once. An empty FolderName also counts as loaded.
      resourceLoaded = true;

      string folderName = FolderName;
      if (string.IsNullOrEmpty(folderName))
        return;

      Callback<string[]> callback = delegate(string[] names)
      {
        // A folder disposed before the files are listed is not registered with search again.
        if (Disposed)
          return;

        resources.Clear();
        if (names != null && names.Length > 0)
        {
          SearchManager.Default.NotifyList.Add(this);
          Utils.GetResources(this, this, names);
        }
      };

      ThreadPool.QueueUserWorkItem(delegate
      {
        string[] names = null;
        try
        {
          // Only top-level *.xaml files are listed. A failure leaves names null, and the callback
          // then only clears resources.
          names = Directory.GetFiles(folderName, "*.xaml");
        }
        catch { }
        // ApplicationIdle ranks below the Background priority used for subfolder listings, so
        // resource loading yields to subfolder updates that are already pending.
        Dispatcher.BeginInvoke(
          DispatcherPriority.ApplicationIdle,
          callback, names);
      });
    }

    public string FolderName
    {
      get { return (string)GetValue(FolderNameProperty); }
      set { SetValue(FolderNameProperty, value); }
    }

    public ObservableCollection<FolderItem> Folders
    {
      get { return folders; }
    }

    public ObservableCollection<ResourceItem> Resources
    {
      get
      {
        if (!resourceLoaded)
        {
          OnResourcesNeeded();
          resourceLoaded = true;
        }
        return resources; 
      }
    }

    protected override void Dispose(bool disposing)
    {
      // The folder leaves the search notify list, and its children are disposed recursively before
      // both collections are cleared.
      if (disposing && !Disposed)
      {
        SearchManager.Default.NotifyList.Remove(this);

        for (int i = 0; i < folders.Count; i++)
        {
          folders[i].Dispose();
        }
        folders.Clear();
        resources.Clear();
        GC.Collect();
      }
      base.Dispose(disposing);
    }
  }
}
