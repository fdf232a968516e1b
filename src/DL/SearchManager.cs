using System.Collections.ObjectModel;

namespace XamlIconViewer.DL
{
  /// <summary>
  /// Holds the folders whose icons the searches follow. While a search is on, every folder loads
  /// its icons as soon as it is listed.
  /// </summary>
  class SearchManager
  {
    static SearchManager defaultManager = new SearchManager();
    ObservableCollection<FolderItem> notifyList = new ObservableCollection<FolderItem>();

    public static SearchManager Default
    {
      get { return defaultManager; }
    }

    public bool Activated { get; internal set; }

    public ObservableCollection<FolderItem> NotifyList
    {
      get { return notifyList; }
    }

    /// <summary>
    /// Turns searching on; the folders already open in the libraries load their icons now, so a
    /// search also covers folders never opened.
    /// </summary>
    public void Enable()
    {
      if (Activated)
        return;

      Activated = true;
      LoadLibraries();
    }

    void LoadLibraries()
    {
      foreach (LibraryItem library in Home.LibraryList)
        LoadResources(library);
    }

    static void LoadResources(FolderItem folder)
    {
      folder.ResourcesNeeded();
      foreach (FolderItem child in folder.Folders)
        LoadResources(child);
    }

    public void Disable()
    {
      Activated = false;
    }
  }
}
