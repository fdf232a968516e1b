namespace XamlIconViewer.DL
{
  /// <summary>
  /// Top folder of the "Libraries" tree; without a folder it only holds the files opened one by
  /// one.
  /// </summary>
  class LibraryItem : FolderItem
  {
    public LibraryItem()
    { }
    public LibraryItem(string folderName)
      : base(folderName)
    { }
  }
}
