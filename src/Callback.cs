namespace XamlIconViewer
{
  /// <summary>
  /// One-argument callback handed to Dispatcher.BeginInvoke.
  /// </summary>
  delegate void Callback<T>(T arg);
}
