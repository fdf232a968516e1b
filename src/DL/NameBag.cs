/*
 * Interns file and folder names: each NameBag hands out one shared reference object per distinct
 * name. FileNameRef keeps its folder part through the shared folder bag, so all files in one
 * folder share that folder's reference.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace XamlIconViewer.DL
{
  public abstract class NameReference
  {
    internal abstract void SetName(string name);
    public abstract string Name { get; }

    /// <summary>
    /// Compares by Name using string.Equals, which is ordinal and case-sensitive, so a reference
    /// equals a plain string with the same name; the hash matches that string's hash.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is string)
        return this.Name.Equals((string)obj);

      return (obj is NameReference) && ((obj as NameReference).Name.Equals(this.Name));
    }
    public override int GetHashCode()
    {
      return Name.GetHashCode();
    }
  }

  public class FolderNameRef : NameReference
  {
    string name;
    internal override void SetName(string name)
    {
      this.name = name;
    }

    public override string Name
    {
      get { return name; }
    }
  }

  public class FileNameRef : NameReference
  {
    string name;
    FolderNameRef folderRef;

    internal override void SetName(string name)
    {
      // For example, C:\a\b.xaml takes folder C:\a from the folder bag and keeps the name b.xaml;
      // Name recombines the two with Path.Combine.
      FileInfo info = new FileInfo(name);
      this.folderRef = NameBag.FolderNameBag.Get(info.DirectoryName);
      this.name = info.Name;
    }

    public override string Name
    {
      get { return Path.Combine(folderRef.Name, name); }
    }
  }

  class NameBag<T> where T : NameReference, new()
  {
    List<T> list = new List<T>();

    T lastChecked = null;
    public T Get(string name)
    {
      // A one-entry cache serves repeated lookups of the same name. Otherwise the list is searched
      // linearly, and a miss creates, names and stores a new reference.
      if(lastChecked != null && lastChecked.Name.Equals(name))
        return lastChecked;

      foreach (T item in list)
      {
        if (item.Name.Equals(name))
        {
          lastChecked = item;
          return item;
        }
      }

      T newItem = new T();
      newItem.SetName(name);
      list.Add(newItem);

      lastChecked = newItem;
      return newItem;
    }
  }

  static class NameBag
  {
    static NameBag<FileNameRef> fileNameBag = new NameBag<FileNameRef>();
    static NameBag<FolderNameRef> folderNameBag = new NameBag<FolderNameRef>();

    internal static NameBag<FileNameRef> FileNameBag
    { get { return NameBag.fileNameBag; } }

    internal static NameBag<FolderNameRef> FolderNameBag
    { get { return NameBag.folderNameBag; } }
  }
}
