using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Xunit;

// The search manager is shared by the whole program, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XamlIconViewer.Tests
{
  /// <summary>
  /// Small icon folders for the tests, and the dispatcher pump that the program's callbacks need.
  /// </summary>
  static class TestTree
  {
    public const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    public const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

    public static string NewFolder()
    {
      string folder = Path.Combine(Path.GetTempPath(), "xiv-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>
    /// Writes a ResourceDictionary file holding an empty Canvas for each key.
    /// </summary>
    public static string WriteDictionary(string folder, string fileName, params string[] keys)
    {
      string entries = "";
      foreach (string key in keys)
        entries += "<Canvas x:Key=\"" + key + "\" Width=\"16\"/>";
      string path = Path.Combine(folder, fileName);
      File.WriteAllText(path, "<ResourceDictionary xmlns=\"" + Presentation + "\" xmlns:x=\"" + Xaml + "\">" + entries + "</ResourceDictionary>");
      return path;
    }

    /// <summary>
    /// Runs the dispatcher's callbacks until done holds or the seconds pass.
    /// </summary>
    public static void PumpUntil(Func<bool> done, int seconds = 10)
    {
      DateTime end = DateTime.Now.AddSeconds(seconds);
      while (!done() && DateTime.Now < end)
      {
        DispatcherFrame frame = new DispatcherFrame();
        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() => frame.Continue = false));
        Dispatcher.PushFrame(frame);
        Thread.Sleep(20);
      }
    }
  }
}
