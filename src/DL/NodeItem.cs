using System;
using System.Windows;

namespace XamlIconViewer.DL
{
  /// <summary>
  /// Base of every tree node. Name is a dependency property, so the tree and menus that bind to
  /// it follow a rename.
  /// </summary>
  class NodeItem : DependencyObject, IDisposable
  {
    public static readonly DependencyProperty NameProperty =
      DependencyProperty.Register("Name", typeof(string), typeof(NodeItem));

    bool disposed;

    public string Name
    {
      get { return (string)GetValue(NameProperty); }
      set { SetValue(NameProperty, value); }
    }

    public bool Disposed
    {
      get { return disposed; }
    }

    public void Dispose()
    {
      Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
      disposed = true;
    }
  }
}
