using System.Windows.Markup;

namespace XamlIconViewer.DL
{
  /// <summary>
  /// One icon: its name, the file it came from and its own XAML, parsed only when first shown.
  /// </summary>
  class ResourceItem
  {
    string name;
    FileNameRef fileName;
    string xmlData;
    object data;

    public ResourceItem(string name, string fileName, string xmlData)
    {
      this.name = name;
      this.fileName = NameBag.FileNameBag.Get(fileName);
      this.xmlData = xmlData;
    }

    public string Name { get { return name; } }
    public FileNameRef FileName { get { return fileName; } }
    public string XmlData { get { return xmlData; } }

    public object Data
    {
      get
      {
        if (data == null)
          data = XamlReader.Parse(xmlData);
        return data;
      }
    }
  }
}
