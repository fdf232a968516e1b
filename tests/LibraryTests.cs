using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using XamlIconViewer.DL;
using Xunit;

namespace XamlIconViewer.Tests
{
  public class LibraryTests
  {
    [Fact]
    public void LibraryListsFoldersLoadsIconsAndEmptiesOnDispose()
    {
      string root = TestTree.NewFolder();
      Directory.CreateDirectory(Path.Combine(root, "Sub", "Deep"));
      Directory.CreateDirectory(Path.Combine(root, ".git"));
      string set = TestTree.WriteDictionary(root, "set.xaml", "ArrowLeft", "Circle");
      File.WriteAllText(Path.Combine(root, "Star.xaml"), "<Canvas xmlns=\"" + TestTree.Presentation + "\"/>");
      File.WriteAllText(Path.Combine(root, "broken.xaml"), "<Canvas");

      LibraryItem library = new LibraryItem(root);
      // A caller that waits on the event right away waits for the listing.
      Assert.False(library.FolderLoadingEvent.WaitOne(0));
      ObservableCollection<ResourceItem> icons = library.Resources;
      TestTree.PumpUntil(() => icons.Count >= 3 && library.Folders.Count > 0 && library.Folders[0].Folders.Count > 0);

      Assert.True(library.FolderLoadingEvent.WaitOne(0));
      Assert.Equal(new[] { "Sub" }, library.Folders.Select(f => f.Name));
      Assert.Equal(new[] { "ArrowLeft", "Circle", "Star" }, icons.Select(i => i.Name).OrderBy(n => n));
      ResourceItem arrow = icons.First(i => i.Name == "ArrowLeft");
      Assert.Equal(set, arrow.FileName.Name);
      XElement xaml = XElement.Parse(arrow.XmlData);
      Assert.Equal(XName.Get("Canvas", TestTree.Presentation), xaml.Name);
      Assert.Null(xaml.Attribute(XName.Get("Key", TestTree.Xaml)));

      // Close Library finds the library that owns a nested folder.
      FolderItem deep = library.Folders[0].Folders[0];
      Assert.True(new ObservableCollection<FolderItem> { library }.FolderExists(deep));
      Assert.False(new ObservableCollection<FolderItem> { library }.FolderExists(new FolderItem()));

      // Mono's DependencyObject.Equals throws, so the folder can't be found in the search
      // manager's list here; emptying the list first keeps Dispose clear of it.
      SearchManager.Default.NotifyList.Clear();
      library.Dispose();
      Assert.Empty(library.Folders);
      Assert.Empty(library.Resources);

      // A folder closed before its icons are listed stays out of the search.
      LibraryItem closed = new LibraryItem(root);
      closed.ResourcesNeeded();
      closed.Dispose();
      TestTree.PumpUntil(() => SearchManager.Default.NotifyList.Count > 0, 2);
      Assert.Empty(SearchManager.Default.NotifyList);
    }
  }
}
