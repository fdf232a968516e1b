/*
 * Checks that a search matches names while ignoring case, and that it picks up icons from a
 * library opened after the search started.
 */
using System.IO;
using System.Linq;
using XamlIconViewer.DL;
using Xunit;

namespace XamlIconViewer.Tests
{
  public class SearchTests
  {
    [Fact]
    public void SearchListsMatchingIconsAndFollowsFoldersLoadedLater()
    {
      string first = TestTree.NewFolder();
      TestTree.WriteDictionary(first, "a.xaml", "NeedleOne", "Hay");
      string later = TestTree.NewFolder();
      TestTree.WriteDictionary(later, "b.xaml", "needleTwo", "Straw");

      LibraryItem opened = new LibraryItem(first);
      // Pumps the dispatcher until both icons of the first file are listed.
      TestTree.PumpUntil(() => opened.Resources.Count == 2);

      // Under Mono Home can't load, so the search starts as if another search had already turned
      // the manager on.
      SearchManager.Default.Activated = true;
      SearchItem search = new SearchItem();
      search.DoSearch("NEEDLE");
      Assert.Equal(new[] { "NeedleOne" }, search.Resources.Select(r => r.Name));

      // Opened while searching, this library joins the manager's list, and its icons arrive
      // through the add path.
      new LibraryItem(later);
      TestTree.PumpUntil(() => search.Resources.Count == 2);
      Assert.Equal(new[] { "NeedleOne", "needleTwo" }, search.Resources.Select(r => r.Name));

      search.Dispose();
      Assert.Empty(search.Resources);
      // The manager is shared by every test, so its list and flag are reset here.
      SearchManager.Default.NotifyList.Clear();
      SearchManager.Default.Disable();
    }
  }
}
