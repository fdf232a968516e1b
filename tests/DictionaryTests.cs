/*
 * Tests dictionary loading from a file, the card's copy being written back, when a dictionary asks
 * to be saved, and the check that stops an icon from being added twice.
 */
using System.Linq;
using XamlIconViewer.DL;
using Xunit;

namespace XamlIconViewer.Tests
{
  public class DictionaryTests
  {
    [Fact]
    public void LoadDictionaryKeepsThePrefixOnlyWhenEveryKeyHasIt()
    {
      string folder = TestTree.NewFolder();
      // One file where every key carries the default prefix and one where only some keys do.
      string prefixed = TestTree.WriteDictionary(folder, "Arrows.xaml", Utils.ResourceItemPrefix + "Up", Utils.ResourceItemPrefix + "Down");
      string mixed = TestTree.WriteDictionary(folder, "Mixed.xaml", Utils.ResourceItemPrefix + "Up", "Down");

      DictionaryItem dictionary = Utils.LoadDictionary(prefixed);
      Assert.Equal("Arrows", dictionary.Name);
      Assert.Equal(prefixed, dictionary.FileName);
      Assert.Equal(Utils.ResourceItemPrefix, dictionary.Prefix);
      // "Icon_Up" is listed as "Up" because the prefix was kept.
      Assert.Equal(new[] { "Up", "Down" }, dictionary.Resources.Select(r => r.Name));
      // A freshly loaded dictionary starts unmodified.
      Assert.False(dictionary.IsModified);

      dictionary = Utils.LoadDictionary(mixed);
      Assert.Equal("", dictionary.Prefix);
      // One key lacks the prefix, so Prefix is empty and the names stay whole.
      Assert.Equal(new[] { Utils.ResourceItemPrefix + "Up", "Down" }, dictionary.Resources.Select(r => r.Name));
    }

    [Fact]
    public void CardMarksTheDictionaryModifiedOnlyForAPrefixChange()
    {
      DictionaryItem dictionary = new DictionaryItem() { Name = "Old" };
      // The flag is cleared first, so any later change to it comes from SaveTo.
      dictionary.SetIsModified(false);
      CompactDictionaryItem card = CompactDictionaryItem.FromDictionary(dictionary);

      card.Name = "New";
      CompactDictionaryItem.SaveTo(card, dictionary);
      Assert.Equal("New", dictionary.Name);
      // A rename alone leaves the dictionary unmodified.
      Assert.False(dictionary.IsModified);

      card.Prefix = "pre_";
      CompactDictionaryItem.SaveTo(card, dictionary);
      Assert.Equal("pre_", dictionary.Prefix);
      Assert.True(dictionary.IsModified);
    }

    [Fact]
    public void ShouldSaveOnlyModifiedDictionariesWithIconsOrAFile()
    {
      DictionaryItem dictionary = new DictionaryItem();
      // A new dictionary with no icons and no file name isn't saved.
      Assert.False(dictionary.ShouldSave());
      dictionary.FileName = "saved.xaml";
      Assert.True(dictionary.ShouldSave());

      dictionary = new DictionaryItem();
      dictionary.Resources.Add(new ResourceItem("Up", "up.xaml", "<Canvas/>"));
      // Adding an icon makes the dictionary ask to be saved, and clearing the modified flag stops
      // it.
      Assert.True(dictionary.ShouldSave());
      dictionary.SetIsModified(false);
      Assert.False(dictionary.ShouldSave());
    }

    [Fact]
    public void SendToAddsEachIconOnce()
    {
      ResourceItem up = new ResourceItem("Up", "up.xaml", "<Canvas/>");
      ResourceItem down = new ResourceItem("Down", "down.xaml", "<Canvas/>");
      DictionaryItem dictionary = new DictionaryItem();
      Assert.False(dictionary.ContainsResourceItem(up));

      // A copy that refers to an icon counts as that icon, so sending "up" again would be skipped.
      dictionary.Resources.Add(new ReferencedResourceItem(up));
      Assert.True(dictionary.ContainsResourceItem(up));
      // The reference held in the dictionary is found as well, by identity.
      Assert.True(dictionary.ContainsResourceItem(dictionary.Resources[0]));
      Assert.False(dictionary.ContainsResourceItem(down));
    }
  }
}
