/*
 * Wraps an existing ResourceItem in a new one, built from its name, the Name of its FileName and
 * its XML data; the original stays reachable through ReferencedItem.
 */
using System.Windows.Controls;

using System.Windows;
using System.Windows.Markup;

namespace XamlIconViewer.DL
{
  class ReferencedResourceItem : ResourceItem
  {
    ResourceItem referencedItem;

    public ReferencedResourceItem(ResourceItem reference)
        : base(reference.Name, reference.FileName.Name, reference.XmlData)
    {
      referencedItem = reference;
    }

    public ResourceItem ReferencedItem { get { return referencedItem; } }
  }
}
