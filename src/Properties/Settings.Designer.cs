namespace XamlIconViewer.Properties
{
  /// <summary>
  /// User settings: the window state and what was open at the last close.
  /// </summary>
  internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
  {
    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

    public static Settings Default
    {
      get { return defaultInstance; }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
    public global::System.Windows.WindowState WindowState
    {
      get { return ((global::System.Windows.WindowState)(this["WindowState"])); }
      set { this["WindowState"] = value; }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string LastOpenedLibrary
    {
      get { return ((string)(this["LastOpenedLibrary"])); }
      set { this["LastOpenedLibrary"] = value; }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string LastOpenedFilesFolder
    {
      get { return ((string)(this["LastOpenedFilesFolder"])); }
      set { this["LastOpenedFilesFolder"] = value; }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    public global::System.Collections.Specialized.StringCollection LastOpenedFolders
    {
      get { return ((global::System.Collections.Specialized.StringCollection)(this["LastOpenedFolders"])); }
      set { this["LastOpenedFolders"] = value; }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    public global::System.Collections.Specialized.StringCollection LastOpenedDictionaries
    {
      get { return ((global::System.Collections.Specialized.StringCollection)(this["LastOpenedDictionaries"])); }
      set { this["LastOpenedDictionaries"] = value; }
    }
  }
}
