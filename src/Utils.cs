using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using XamlIconViewer.DL;

namespace XamlIconViewer
{
  static class Utils
  {
    /// <summary>
    /// The prefix that every new dictionary starts with.
    /// </summary>
    public const string ResourceItemPrefix = "Icon_";

    static readonly XNamespace XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

    /// <summary>
    /// Reads the files on a pool thread and adds their icons to the folder's Resources on the
    /// owner's Dispatcher thread. A file that can't be read is skipped.
    /// </summary>
    public static void GetResources(DispatcherObject owner, FolderItem folder, string[] fileNames)
    {
      ThreadPool.QueueUserWorkItem(delegate
      {
        foreach (string fileName in fileNames)
        {
          Callback<List<KeyValuePair<string, string>>> callback = delegate(List<KeyValuePair<string, string>> icons)
          {
            // A folder closed meanwhile stays empty.
            if (folder.Disposed)
              return;

            foreach (KeyValuePair<string, string> icon in icons)
              folder.Resources.Add(new ResourceItem(icon.Key, fileName, icon.Value));
          };
          owner.Dispatcher.BeginInvoke(DispatcherPriority.Background, callback, ReadIcons(fileName));
        }
      });
    }

    /// <summary>
    /// Splits a file into its icons as name and XAML pairs: one per keyed entry of a
    /// ResourceDictionary, named by its x:Key, else the whole file named after it. Each XAML keeps
    /// the namespace declarations and drops the x:Key, so it parses on its own. A file that can't
    /// be read or isn't XML gives none.
    /// </summary>
    static List<KeyValuePair<string, string>> ReadIcons(string fileName)
    {
      List<KeyValuePair<string, string>> icons = new List<KeyValuePair<string, string>>();
      XElement root;
      try
      {
        root = XDocument.Load(fileName).Root;
      }
      catch
      {
        return icons;
      }

      if (root.Name.LocalName != "ResourceDictionary")
      {
        icons.Add(new KeyValuePair<string, string>(Path.GetFileNameWithoutExtension(fileName), root.ToString()));
        return icons;
      }

      foreach (XElement entry in root.Elements())
      {
        XAttribute key = entry.Attribute(XamlNamespace + "Key");
        if (key == null)
          continue;

        XElement icon = new XElement(entry);
        icon.Attribute(XamlNamespace + "Key").Remove();
        foreach (XAttribute declaration in root.Attributes().Where(a => a.IsNamespaceDeclaration))
        {
          if (icon.Attribute(declaration.Name) == null)
            icon.Add(new XAttribute(declaration));
        }
        icons.Add(new KeyValuePair<string, string>(key.Value, icon.ToString()));
      }
      return icons;
    }

    /// <summary>
    /// Opens a ResourceDictionary file as a dictionary. The names drop the default prefix only
    /// when every key has it, so a save straight after writes the same keys.
    /// </summary>
    public static DictionaryItem LoadDictionary(string fileName)
    {
      List<KeyValuePair<string, string>> icons = ReadIcons(fileName);
      DictionaryItem dictionary = new DictionaryItem();
      dictionary.Name = Path.GetFileNameWithoutExtension(fileName);
      dictionary.FileName = fileName;
      if (!icons.TrueForAll(icon => icon.Key.StartsWith(ResourceItemPrefix)))
        dictionary.Prefix = string.Empty;

      foreach (KeyValuePair<string, string> icon in icons)
        dictionary.Resources.Add(new ResourceItem(icon.Key.Substring(dictionary.Prefix.Length), fileName, icon.Value));

      dictionary.SetIsModified(false);
      return dictionary;
    }

    /// <summary>
    /// Prefix plus name as a XAML name, each character not allowed made '_', with a number
    /// appended while the dictionary already holds that key.
    /// </summary>
    public static string SafeResourceKeyName(this ResourceDictionary dictionary, string prefix, string name)
    {
      char[] chars = (prefix + name).ToCharArray();
      for (int i = 0; i < chars.Length; i++)
      {
        if (!(char.IsLetter(chars[i]) || chars[i] == '_' || (i > 0 && char.IsDigit(chars[i]))))
          chars[i] = '_';
      }

      string key = new string(chars);
      string result = key;
      for (int n = 1; dictionary.Contains(result); n++)
        result = key + n;
      return result;
    }

    /// <summary>
    /// True when the dictionary holds the item or a copy that refers to it.
    /// </summary>
    public static bool ContainsResourceItem(this DictionaryItem dictionary, ResourceItem item)
    {
      foreach (ResourceItem resource in dictionary.Resources)
      {
        ReferencedResourceItem reference = resource as ReferencedResourceItem;
        if (resource == item || (reference != null && reference.ReferencedItem == item))
          return true;
      }
      return false;
    }

    /// <summary>
    /// True when the folder is anywhere in the subtree.
    /// </summary>
    public static bool FolderExists(this ObservableCollection<FolderItem> folders, FolderItem folder)
    {
      foreach (FolderItem item in folders)
      {
        if (item == folder || item.Folders.FolderExists(folder))
          return true;
      }
      return false;
    }

    /// <summary>
    /// The element of the given type at the point: the hit element or its nearest visual ancestor
    /// of that type, else null.
    /// </summary>
    public static DependencyObject HitTest(Visual reference, Point point, Type type)
    {
      HitTestResult result = VisualTreeHelper.HitTest(reference, point);
      DependencyObject element = result == null ? null : result.VisualHit;
      while (element != null && !type.IsInstanceOfType(element))
        element = VisualTreeHelper.GetParent(element);
      return element;
    }
  }
}
