/*
 * Runs the main window, which keeps three static observable lists and binds each one to a branch
 * of the navigation tree in Window_Loaded: libraries (a fixed "Files" library plus opened
 * folders), resource dictionaries and searches. Selecting a tree node puts that node's Resources,
 * sorted by Name, into lbMedia. The selection in lbMedia drives copying, removing, sending to a
 * dictionary and drag-and-drop. Routed commands, each paired with an Executed and usually a
 * CanExecute handler, act on whichever tree node is selected. Open folders, dictionary file names
 * and the window state are stored in application settings; the constructor loads them and
 * Window_Closing saves them.
 */
namespace XamlIconViewer
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Shapes;
	using XamlIconViewer.DL;
	using System.IO;
	using System.Windows.Markup;
	using System.Xml;
	using System.Windows.Media;
	using Microsoft.Win32;

	/// <summary>
	/// Interaction logic for Home.xaml
	/// </summary>
	public partial class Home : Window
	{
		/// <summary>
		/// Upper bound on SearchList. When 15 searches exist, DoSearch disposes and drops the
		/// oldest (index 0) before adding a new one, so the count never goes above 15.
		/// </summary>
		const int MAX_SEARCHITEM = 15;
		/// <summary>
		/// These lists are static, so they belong to the class rather than to one window. The
		/// constructor adds the Files library before any saved folders, so it sits at index 0;
		/// SaveLastOpenedLibraries depends on that position.
		/// </summary>
		private static ObservableCollection<LibraryItem> _libraryList = new ObservableCollection<LibraryItem>();
		private static ObservableCollection<DictionaryItem> _dictionaryList = new ObservableCollection<DictionaryItem>();
		private static ObservableCollection<SearchItem> _searchList = new ObservableCollection<SearchItem>();

		/// <summary>
		/// Library for files opened one at a time. CloseLibrary only empties it and never removes
		/// it, and it is the only library whose resources RemoveResource deletes.
		/// </summary>
		private LibraryItem _filesLibrary;

		public Home()
		{
			// The splash is shown before the lists are filled so it stays visible while saved
			// libraries and dictionaries load.
			Splash splash = new Splash();
			splash.Show();
			// The Files library must be added before the saved folders so that it takes index 0 in
			// LibraryList.
			InitFilesLibrary();
			LoadLastOpenedLibraries();
			LoadLastOpenedDictionaries();
			InitializeComponent();
			// Only Maximized is restored; any other stored state, Minimized included, becomes
			// Normal, so the window never starts minimized.
			System.Windows.WindowState ws = Properties.Settings.Default.WindowState;

            if (ws == System.Windows.WindowState.Maximized)
            {
                this.WindowState = ws;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            
            // Blocks the UI thread for 1.5 seconds, which keeps the splash on screen for at least
            // that long after loading finishes.
            System.Threading.Thread.Sleep(1500);
            splash.Close();
		}

		void InitFilesLibrary()
		{
			_filesLibrary = new LibraryItem();
			_filesLibrary.Name = "Files";
			LibraryList.Add(_filesLibrary);
		}

		#region Properties
		internal static ObservableCollection<LibraryItem> LibraryList
		{
			get { return _libraryList; }
		}

		internal static ObservableCollection<DictionaryItem> DictionaryList
		{
			get { return _dictionaryList; }
		}

		internal static ObservableCollection<SearchItem> SearchList
		{
			get { return _searchList; }
		}

		#endregion
		
		private void Test()
		{
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();

			// Default to the My Documents folder.
			folderBrowserDialog1.RootFolder = Environment.SpecialFolder.Desktop;
			folderBrowserDialog1.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			
			// Show the FolderBrowserDialog.
			folderBrowserDialog1.ShowDialog();
		}

		#region Commands

		/// <summary>
		/// Each command is one static RoutedCommand behind a read-only static property, so every
		/// Home instance shares the same command objects.
		/// </summary>
		static RoutedCommand _openLibraryCommand = new RoutedCommand();

		public static RoutedCommand OpenLibraryCommand
		{
			get { return Home._openLibraryCommand; }
		}

		static RoutedCommand _closeLibraryCommand = new RoutedCommand();

		public static RoutedCommand CloseLibraryCommand
		{
			get { return Home._closeLibraryCommand; }
		}

		static RoutedCommand _openFilesCommand = new RoutedCommand();

		public static RoutedCommand OpenFilesCommand
		{
			get { return Home._openFilesCommand; }
		}

		static RoutedCommand _createDictionaryCommand = new RoutedCommand();

		public static RoutedCommand CreateDictionaryCommand
		{
			get { return Home._createDictionaryCommand; }
		}

		static RoutedCommand _closeDictionaryCommand = new RoutedCommand();

		public static RoutedCommand CloseDictionaryCommand
		{
			get { return Home._closeDictionaryCommand; }
		}

		static RoutedCommand _saveDictionaryCommand = new RoutedCommand();

		public static RoutedCommand SaveDictionaryCommand
		{
			get { return Home._saveDictionaryCommand; }
		}

		static RoutedCommand _saveAllDictionaryCommand = new RoutedCommand();

		public static RoutedCommand SaveAllDictionaryCommand
		{
			get { return Home._saveAllDictionaryCommand; }
		}

		static RoutedCommand _removeResourceCommand = new RoutedCommand();

		public static RoutedCommand RemoveResourceCommand
		{
			get { return Home._removeResourceCommand; }
		}

		static RoutedCommand _removeDictionaryResourceCommand = new RoutedCommand();

		public static RoutedCommand RemoveDictionaryResourceCommand
		{
			get { return Home._removeDictionaryResourceCommand; }
		}

		static RoutedCommand _sendToDictionaryCommand = new RoutedCommand();

		public static RoutedCommand SendToDictionaryCommand
		{
			get { return Home._sendToDictionaryCommand; }
		}

		static RoutedCommand _exitCommand = new RoutedCommand();

		public static RoutedCommand ExitCommand
		{
			get { return Home._exitCommand; }
		}

		static RoutedCommand _refreshSearchCommand = new RoutedCommand();

		public static RoutedCommand RefreshSearchCommand
		{
			get { return Home._refreshSearchCommand; }
		}

		static RoutedCommand _removeSearchCommand = new RoutedCommand();

		public static RoutedCommand RemoveSearchCommand
		{
			get { return Home._removeSearchCommand; }
		}

		static RoutedCommand _selectAllCommand = new RoutedCommand();

		public static RoutedCommand SelectAllCommand
		{
			get { return Home._selectAllCommand; }
		}

		static RoutedCommand _copySelectedCommand = new RoutedCommand();

		public static RoutedCommand CopySelectedCommand
		{
			get { return Home._copySelectedCommand; }
		}

		static RoutedCommand _copyDictionaryCommand = new RoutedCommand();

		public static RoutedCommand CopyDictionaryCommand
		{
			get { return Home._copyDictionaryCommand; }
		}

		static RoutedCommand _openDictionaryCommand = new RoutedCommand();

		public static RoutedCommand OpenDictionaryCommand
		{
			get { return Home._openDictionaryCommand; }
		}
		#endregion

		/// <summary>
		/// The folder dialog starts at the last chosen library folder, or at Documents when none is
		/// stored. The chosen path is saved as the last folder even when that library is already
		/// open. The duplicate check compares folder names case-insensitively in the current
		/// culture; a match means nothing is added and the selection does not move.
		/// </summary>
		private void OpenLibraryExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
			dlg.RootFolder = Environment.SpecialFolder.Desktop;
			dlg.SelectedPath = string.IsNullOrEmpty(Properties.Settings.Default.LastOpenedLibrary) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : Properties.Settings.Default.LastOpenedLibrary;

			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				Properties.Settings.Default.LastOpenedLibrary = dlg.SelectedPath;
				Properties.Settings.Default.Save();
				if (!LibraryList.Any(i => string.Equals(i.FolderName, dlg.SelectedPath, StringComparison.CurrentCultureIgnoreCase)))
				{
					LibraryItem item = new LibraryItem(dlg.SelectedPath);
					LibraryList.Add(item);
					NavigateTo(item);
				}
			}
		}

		/// <summary>
		/// Finds the library that owns a tree node. A library owns itself. A FolderItem belongs to
		/// the first library whose Folders report that it exists. Null, dictionaries and searches
		/// give null.
		/// </summary>
		private LibraryItem GetFolderOwner(NodeItem item)
		{
			if (item == null)
				return null;

			if (item is LibraryItem)
				return item as LibraryItem;

			if (!(item is FolderItem))
				return null;

			FolderItem folder = item as FolderItem;
			foreach (LibraryItem lib in LibraryList)
			{
				if (lib.Folders.FolderExists(folder))
					return lib;
			}

			return null;
		}

		private void CloseLibraryExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NodeItem item = SelectedNavigationItem;

			if (item == null)
				return;

			LibraryItem library = GetFolderOwner(item);

			if (library == null)
				return;

			// The Files library is emptied but kept, so it stays at index 0. Every other library
			// is disposed before it is removed from the list.
			if (library == _filesLibrary)
			{
				_filesLibrary.Resources.Clear();
				return;
			}
			
			library.Dispose();
			LibraryList.Remove(library);
		}

		/// <summary>
		/// Loads the selected .xaml files into the Files library and then selects that library.
		/// dlg.FileName is the first selected file, so its folder becomes the starting folder for
		/// the next open.
		/// </summary>
		private void OpenFilesExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.CheckFileExists = true;
			dlg.Multiselect = true;
			dlg.Filter = "Xaml Files (*.xaml)|*.xaml";
			dlg.FilterIndex = 1;
			dlg.DefaultExt = "xaml";
			dlg.InitialDirectory = string.IsNullOrEmpty(Properties.Settings.Default.LastOpenedFilesFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : Properties.Settings.Default.LastOpenedFilesFolder;
			if(dlg.ShowDialog()==true)
			{
				Utils.GetResources(_filesLibrary, _filesLibrary, dlg.FileNames);
				NavigateTo(_filesLibrary);
				Properties.Settings.Default.LastOpenedFilesFolder = new FileInfo(dlg.FileName).DirectoryName;
				Properties.Settings.Default.Save();
			}
		}
		
		/// <summary>
		/// DictionaryCard edits the new item. Only when the dialog returns true is the item added,
		/// with the send-to menus marked for rebuild. A cancelled dialog returns null and adds
		/// nothing.
		/// </summary>
		private DictionaryItem CreateDictionary()
		{
			DictionaryItem dic = new DictionaryItem();
			if (DictionaryCard.ShowDialog(this, dic))
			{
				DictionaryList.Add(dic);
				dictionaryListDirty = true;
				return dic;
			}
			return null;
		}

		private void CreateDictionaryExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			DictionaryItem dic = CreateDictionary();
			if (dic != null)
				NavigateTo(dic);
		}

		/// <summary>
		/// A dictionary without a file name first asks for a path, suggesting its Name plus
		/// ".xaml". Cancelling that dialog returns false without any message. FileName is set
		/// before writing, so a failed write still keeps the chosen path. The result is true only
		/// when both serialization and the file write succeed, and only then is the modified flag
		/// cleared.
		/// </summary>
		private bool SaveDictionary(DictionaryItem dic)
		{
			if (string.IsNullOrEmpty(dic.FileName))
			{
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.Filter = "Xaml Files (*.xaml)|*.xaml";
				dlg.FilterIndex = 1;
				dlg.Title = string.Format("Save Dictionary {0}", dic.Name);
				dlg.FileName = System.IO.Path.Combine(dlg.InitialDirectory, dic.Name + ".xaml");
				dlg.AddExtension = true;
				dlg.OverwritePrompt = true;
				if (dlg.ShowDialog() != true)
					return false;
				dic.FileName = dlg.FileName;
			}
			// The dictionary is written to memory first, so a failed save leaves an existing file
			// as it was; the user is told when it fails.
			MemoryStream stream = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			XmlWriter writer = XmlWriter.Create(stream, settings);
			bool isSaved = false;
			
			try
			{
				isSaved = SaveDictionary(dic, writer);
				if (isSaved)
					File.WriteAllBytes(dic.FileName, stream.ToArray());
			}
			catch
			{
				isSaved = false;
			}
			finally
			{
				stream.Close();
			}

			if (isSaved)
				dic.SetIsModified(false);
			else
				MessageBox.Show(this, string.Format("Can not save dictionary '{0}'", dic.Name));
			return isSaved;
		}

		/// <summary>
		/// Builds a WPF ResourceDictionary from the items, each keyed by SafeResourceKeyName with
		/// the dictionary's prefix and the item name. Only a failure inside XamlWriter.Save becomes
		/// false. An exception thrown by Add while the dictionary is being built reaches the
		/// caller.
		/// </summary>
		private bool SaveDictionary(DictionaryItem dic, XmlWriter writer)
		{
			System.Windows.ResourceDictionary resourceDictionary = new System.Windows.ResourceDictionary();
			string keyName;
			foreach (ResourceItem item in dic.Resources)
			{
				keyName = resourceDictionary.SafeResourceKeyName(dic.Prefix, item.Name);
				resourceDictionary.Add(keyName, item.Data);
			}

			try
			{
				System.Windows.Markup.XamlWriter.Save(resourceDictionary, writer);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// An empty dictionary that was never saved closes without asking. A modified one asks
		/// Yes/No/Cancel. An unmodified one just closes. Each removal marks the send-to menus for
		/// rebuild.
		/// </summary>
		private void CloseDictionaryExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NodeItem item = SelectedNavigationItem;
			if (!(item is DictionaryItem))
				return;
			DictionaryItem dic = item as DictionaryItem;
			if (dic.Resources.Count == 0 && string.IsNullOrEmpty(dic.FileName))
			{
				DictionaryList.Remove(dic);
				dictionaryListDirty = true;
				return;
			}
			if (dic.IsModified)
			{
				MessageBoxResult res= MessageBox.Show(this, string.Format("Save changes in dictionary '{0}'?", dic.Name), "Confirm", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				switch (res)
				{
					case MessageBoxResult.Cancel:
						return;
					case MessageBoxResult.No:
						DictionaryList.Remove(dic);
						dictionaryListDirty = true;
						return;
					case MessageBoxResult.Yes:
						// The dictionary stays open when the save fails or the user cancels the
						// file dialog.
						if (!SaveDictionary(dic))
							return;
						DictionaryList.Remove(dic);
						dictionaryListDirty = true;
						return;
				}
			}
			else
			{
				DictionaryList.Remove(dic);
				dictionaryListDirty = true;
				return;
			}
		}

		private void SaveDictionaryExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NodeItem item = SelectedNavigationItem;
			if (!(item is DictionaryItem))
				return;
			DictionaryItem dic = item as DictionaryItem;
			SaveDictionary(dic);
		}

		/// <summary>
		/// The search is disposed before it is removed. When the last search goes, the shared
		/// SearchManager is disabled.
		/// </summary>
		private void RemoveSearchExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NodeItem item = SelectedNavigationItem;
			if (!(item is SearchItem))
				return;
			SearchItem search = item as SearchItem;
			search.Dispose();
			SearchList.Remove(search);
			if (SearchList.Count == 0)
				SearchManager.Default.Disable();
		}

		private void RefreshSearchExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NodeItem item = SelectedNavigationItem;
			if (!(item is SearchItem))
				return;
			SearchItem search = item as SearchItem;
			search.Refresh();
		}

		/// <summary>
		/// Saves every open dictionary, whether or not it is modified. Each unnamed one asks for a
		/// path, and each failure shows its own message without stopping the loop.
		/// </summary>
		private void SaveAllDictionaryExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (DictionaryItem item in DictionaryList)
				SaveDictionary(item);
		}

		private void ExitExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Works only when the Files library is selected. The loop runs backwards because removing
		/// an item from the source also removes it from SelectedItems; counting forwards would skip
		/// every other item.
		/// </summary>
		private void RemoveResourceExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NodeItem item = SelectedNavigationItem;
			if (item == _filesLibrary)
			{
				var selitems = lbMedia.SelectedItems;
				for (int i = selitems.Count - 1; i >= 0; i--)
				{
					_filesLibrary.Resources.Remove(selitems[i] as ResourceItem);
				}
			}
		}

		private void RemoveDictionaryResourceExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NodeItem item = SelectedNavigationItem;
			if (item is DictionaryItem)
			{
				DictionaryItem dic = item as DictionaryItem;
				// Nothing is removed and the modified flag is left as it is unless at least one
				// item is selected.
				if (lbMedia.HasItems && lbMedia.SelectedItems != null && lbMedia.SelectedItems.Count>0)
				{
					var selitems = lbMedia.SelectedItems;
					for (int i = selitems.Count - 1; i >= 0; i--)
					{
						dic.Resources.Remove(selitems[i] as ResourceItem);
					}
					dic.SetIsModified(true);
				}
			}
		}

		/// <summary>
		/// Items the dictionary already contains are skipped, so sending the same selection twice
		/// adds no duplicates. New entries are wrapped in ReferencedResourceItem rather than added
		/// directly.
		/// </summary>
		private void SendTo(DictionaryItem dic)
		{
			if (MediaHasSelection())
			{
				foreach (ResourceItem item in lbMedia.SelectedItems)
				{
					if (!dic.ContainsResourceItem(item))
						dic.Resources.Add(new ReferencedResourceItem(item));
				}
			}
		}

		/// <summary>
		/// The parameter is the target dictionary that CreateSendToMenuItem attaches to each menu
		/// entry.
		/// </summary>
		private void SendToDictionaryExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter == null || !(e.Parameter is DictionaryItem))
				return;

			SendTo(e.Parameter as DictionaryItem);
		}

		private void SelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SelectAll_Click(null, null);
		}

		/// <summary>
		/// Serializes the selection through a temporary dictionary with an empty prefix, then
		/// copies only the inner XAML. The selected items are added to that dictionary directly,
		/// not wrapped.
		/// </summary>
		private void CopySelected()
		{
			if (MediaHasSelection())
			{
				DictionaryItem dic = new DictionaryItem();
				dic.Prefix = string.Empty;
				foreach (ResourceItem item in lbMedia.SelectedItems)
				{
					dic.Resources.Add(item);
				}
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				StringBuilder sb = new StringBuilder();
				XmlWriter writer = XmlWriter.Create(sb, settings);
				SaveDictionary(dic, writer);

				string st = sb.ToString();

				// Example: for "<ResourceDictionary xmlns=...>X</ResourceDictionary>", i ends on
				// the '>' of the opening tag and j on the '<' of the closing tag, so Substring(i +
				// 1, j - i - 1) gives "X".
				int i = st.IndexOf("<ResourceDictionary", 0);
				i = st.IndexOf(">", i);
				int j = st.LastIndexOf("</ResourceDictionary>");
				
				try
				{
					Clipboard.SetText(st.Substring(i + 1, j - i - 1));
				}
				catch
				{
					MessageBox.Show("Can not open clipboard");
				}
			}
		}

		private void CopySelectedExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CopySelected();
		}

		private void CopyDictionaryExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NodeItem item = SelectedNavigationItem;
			if (item is DictionaryItem)
			{
				CopyDictionary(item as DictionaryItem);
			}
		}

		/// <summary>
		/// Unlike CopySelected, this copies the whole serialized dictionary, including the root
		/// element and the dictionary's own prefix.
		/// </summary>
		private void CopyDictionary(DictionaryItem dictionaryItem)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			StringBuilder sb = new StringBuilder();
			XmlWriter writer = XmlWriter.Create(sb, settings);
			SaveDictionary(dictionaryItem, writer);
			try
			{
				Clipboard.SetText(sb.ToString());
			}
			catch
			{
				MessageBox.Show("Can not open clipboard!");
			}
		}

		/// <summary>
		/// Shares the LastOpenedFilesFolder setting with OpenFiles, so both dialogs start in the
		/// folder last used by either one.
		/// </summary>
		private void OpenDictionaryExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.CheckFileExists = true;
			dlg.Multiselect = false;
			dlg.Filter = "Xaml Files (*.xaml)|*.xaml";
			dlg.FilterIndex = 1;
			dlg.DefaultExt = "xaml";
			dlg.InitialDirectory = string.IsNullOrEmpty(Properties.Settings.Default.LastOpenedFilesFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : Properties.Settings.Default.LastOpenedFilesFolder;
			if (dlg.ShowDialog() == true)
			{
				DictionaryItem dic = OpenDictionary(dlg.FileName);
				DictionaryList.Add(dic);
				NavigateTo(dic);
				Properties.Settings.Default.LastOpenedFilesFolder = new FileInfo(dlg.FileName).DirectoryName;
				Properties.Settings.Default.Save();
			}
		}

		/// <summary>
		/// Each CanExecute handler sets Handled so routing stops here, then enables its command
		/// from the type of the selected tree node.
		/// </summary>
		private void CloseDictionaryCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			NodeItem item = SelectedNavigationItem;
			e.CanExecute = item is DictionaryItem;
		}
				
		private void CloseLibraryCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			NodeItem item = SelectedNavigationItem;
			e.CanExecute = item is LibraryItem || item is FolderItem; 
		}

		/// <summary>
		/// A non-null SelectedItem means at least one item is selected, whatever the selection
		/// mode.
		/// </summary>
		private bool MediaHasSelection()
		{
			return (lbMedia.SelectedItem != null);
		}

		private void RemoveResourceCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			NodeItem item = SelectedNavigationItem;
			e.CanExecute = item == _filesLibrary && MediaHasSelection();
		}

		private void RemoveDictionaryResourceCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			NodeItem item = SelectedNavigationItem;
			e.CanExecute = item is DictionaryItem && MediaHasSelection();
		}
		
		private void RefreshSearchCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			NodeItem item = SelectedNavigationItem;
			e.CanExecute = item is SearchItem;
		}

		private void RemoveSearchCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			NodeItem item = SelectedNavigationItem;
			e.CanExecute = item is SearchItem;
		}

		private void CopyDictionaryCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			NodeItem item = SelectedNavigationItem;
			e.CanExecute = item is DictionaryItem;
		}

		private void CopySelectedCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = MediaHasSelection();
		}

		/// <summary>
		/// Looks for the tree container only in the branch that matches the item's type.
		/// ContainerFromItem returns null when no container has been generated yet, and in that
		/// case the selection does not change.
		/// </summary>
		private void NavigateTo(NodeItem item)
		{
			TreeViewItem tvi = null;
			if (item is LibraryItem)
				tvi = tviLibrary.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
			else if (item is DictionaryItem)
				tvi = tviDictionary.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
			else if (item is SearchItem)
				tvi = tviSearch.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
			if (tvi != null)
				tvi.IsSelected = true;
		}

		/// <summary>
		/// Any selection that is not a NodeItem reads as null, so every handler that uses this
		/// treats it as "nothing selected".
		/// </summary>
		NodeItem SelectedNavigationItem
		{
			get
			{
				if (tvNavigation.SelectedItem is NodeItem)
					return tvNavigation.SelectedItem as NodeItem;
				return null;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			tviLibrary.DataContext = LibraryList;
			tviDictionary.DataContext = DictionaryList;
			tviSearch.DataContext = SearchList;
		}

		/// <summary>
		/// For a folder, dictionary or search, the default view of its Resources gets an ascending
		/// Name sort and becomes lbMedia's DataContext. The change subscription moves to that
		/// collection so the status bar follows adds and removes. With nothing selected, the list
		/// and the subscription are cleared.
		/// </summary>
		private void tvNavigation_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			NodeItem item = SelectedNavigationItem;
			if (item == null)
			{
				lbMedia.DataContext = null;
				AttachCollectionSource(null);
			}
			else if (item is FolderItem)
			{
				FolderItem folder = item as FolderItem;
				var view = CollectionViewSource.GetDefaultView(folder.Resources) as CollectionView;
				AttachCollectionSource(folder.Resources);
				view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
				lbMedia.DataContext = view;
			}
			else if (item is DictionaryItem)
			{
				DictionaryItem dictionary = item as DictionaryItem;
				var view = CollectionViewSource.GetDefaultView(dictionary.Resources) as CollectionView;
				AttachCollectionSource(dictionary.Resources);
				view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
				lbMedia.DataContext = view;
			}
			else if (item is SearchItem)
			{
				SearchItem search = item as SearchItem;
				var view = CollectionViewSource.GetDefaultView(search.Resources) as CollectionView;
				AttachCollectionSource(search.Resources);
				view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
				lbMedia.DataContext = view;
			}
			UpdateRecordStatus();
		}

		/// <summary>
		/// The one collection whose changes refresh the status bar. AttachCollectionSource detaches
		/// the old one first, so at most one handler is subscribed at any time.
		/// </summary>
		private INotifyCollectionChanged currentCollectionSource;

		void DetachCollectionSource()
		{
			if (currentCollectionSource != null)
			{
				currentCollectionSource.CollectionChanged -= src_CollectionChanged;
			}
		}

		void AttachCollectionSource(INotifyCollectionChanged src)
		{
			DetachCollectionSource();
			currentCollectionSource = src;
			if (src != null)
			{
				src.CollectionChanged += src_CollectionChanged;
			}
		}

		void src_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateRecordStatus();
		}

		/// <summary>
		/// Example: with 10 items, the third selected and 2 selected in all, the text is "Position:
		/// 3 of 10 , Selection: 2". SelectedIndex is -1 when nothing is selected, which shows
		/// "(None)". An empty list shows "No selection".
		/// </summary>
		private void UpdateRecordStatus()
		{
			if (!lbMedia.HasItems)
			{
				sbiRecord.Content = "No selection";
				return;
			}
			int pos = lbMedia.SelectedIndex;
			int selrecords = (lbMedia.SelectedItems == null ? 0 : lbMedia.SelectedItems.Count);
			sbiRecord.Content = string.Format("Position: {0} of {1} , Selection: {2}", pos < 0 ? "(None)" : (pos + 1).ToString(), lbMedia.Items.Count, selrecords);
		}

		private void lbMedia_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateRecordStatus();
		}

		/// <summary>
		/// A null argument makes the "&lt;New Dictionary&gt;" entry, which creates a dictionary and
		/// sends the selection to it. Otherwise the header is bound to the dictionary's Name, and
		/// the entry runs SendToDictionaryCommand with that dictionary as its parameter.
		/// </summary>
		private MenuItem CreateSendToMenuItem(DictionaryItem dic)
		{
			MenuItem ret = new MenuItem();
			if (dic == null)
			{
				ret.Header = "<New Dictionary>";
				ret.Click += new RoutedEventHandler(SendToNewDictionary_Click);
			}
			else
			{
				Binding bnd = new Binding("Name");
				ret.DataContext = dic;
				ret.SetBinding(MenuItem.HeaderProperty, bnd);
				ret.Command = SendToDictionaryCommand;
				ret.CommandParameter = dic;
			}
			return ret;
		}

		void SendToNewDictionary_Click(object sender, RoutedEventArgs e)
		{
			DictionaryItem dic = CreateDictionary();
			if (dic != null)
				SendTo(dic);
		}

		/// <summary>
		/// Rebuilds both send-to menus the same way: the new-dictionary entry, a separator only
		/// when dictionaries exist, then one entry per dictionary in list order.
		/// </summary>
		private void UpdateSendToMenuItems()
		{
			miSendTo.Items.Clear();
			miSendTo2.Items.Clear();

			miSendTo.Items.Add(CreateSendToMenuItem(null));
			miSendTo2.Items.Add(CreateSendToMenuItem(null));
			if (DictionaryList.Count > 0)
			{
				miSendTo.Items.Add(new Separator());
				miSendTo2.Items.Add(new Separator());
			}
			foreach (DictionaryItem item in DictionaryList)
			{
				miSendTo.Items.Add(CreateSendToMenuItem(item));
				miSendTo2.Items.Add(CreateSendToMenuItem(item));
			}
		}

		private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			NodeItem item = SelectedNavigationItem;
			// Sending is allowed only from a folder or search node that has a selection in
			// lbMedia; dictionary nodes and empty selections disable both menus.
			bool canSend = ((item is FolderItem) || (item is SearchItem)) && MediaHasSelection();
			miSendTo.IsEnabled = canSend;
			miSendTo2.IsEnabled = canSend;
			if (dictionaryListDirty)
				UpdateSendToMenuItems();
		}

		private void SelectAll_Click(object sender, RoutedEventArgs e)
		{
			lbMedia.SelectAll();
		}

		private void RemoveSelectedResource_Click(object sender, RoutedEventArgs e)
		{
			NodeItem item = SelectedNavigationItem;
			if (item == _filesLibrary)
			{
				RemoveResourceCommand.Execute(null, this);
			}
			else if (item is DictionaryItem)
			{
				RemoveDictionaryResourceCommand.Execute(null, this);
			}
		}

		/// <summary>
		/// Ignores the placeholder text while the box is unfocused, then clears the box. Empty or
		/// whitespace-only text stops here. A search whose Name matches exactly (ordinal,
		/// case-sensitive) is reused and run again; otherwise a new one is added. The search is
		/// selected in the tree before it runs.
		/// </summary>
		private void DoSearch()
		{
			string searchName = txtSearch.Text;
			if (!txtSearch.IsFocused)
				if (searchName == "Enter Search Text")
					return;
			txtSearch.ClearValue(TextBox.TextProperty);
			if (string.IsNullOrEmpty(searchName))
				return;
			searchName = searchName.Trim();
			if(string.IsNullOrEmpty(searchName))
				return;
			SearchItem searchItem = null;
			foreach (SearchItem item in SearchList)
			{
				if (item.Name.Equals(searchName))
				{
					searchItem = item;
					break;
				}
			}
			if (searchItem == null)
			{
				searchItem = new SearchItem();
				// Example: with 15 searches, the one at index 0 is disposed and removed and the
				// new one is appended, so the count stays at 15.
				if (SearchList.Count >= MAX_SEARCHITEM)
				{
					SearchList[0].Dispose();
					SearchList.RemoveAt(0);
				}
				SearchList.Add(searchItem);
			}
			NavigateTo(searchItem);
			searchItem.DoSearch(searchName);
		}

		private void btnSearch_Click(object sender, RoutedEventArgs e)
		{
			DoSearch();
		}

		private void txtSearch_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Marking Return handled keeps the key from reaching any other handler.
				e.Handled = true;
				DoSearch();
			}
		}

		/// <summary>
		/// A prompt appears only when at least one dictionary reports ShouldSave; otherwise the
		/// window closes and the settings are saved directly.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			bool save = false;
			foreach (DictionaryItem item in DictionaryList)
			{
				if (item.ShouldSave())
				{
					save = true;
					break;
				}
			}
			if (save)
			{
				// Yes saves every dictionary, not only the modified ones, and a dictionary with no
				// file name opens a save dialog. Cancel, or a modified dictionary that isn't saved,
				// keeps the window open and skips saving the settings.
				MessageBoxResult res = MessageBox.Show(this, "Save modified dictionaries?", "Confirm", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				switch (res)
				{
					case MessageBoxResult.No:
						break;
					case MessageBoxResult.Yes:
						foreach (DictionaryItem item in DictionaryList)
						{
							if (!SaveDictionary(item) && item.ShouldSave())
							{
								e.Cancel = true;
								return;
							}
						}
						break;
					case MessageBoxResult.Cancel:
						e.Cancel = true;
						return;
				}
			}
			SaveLastOpenedLibraries();
			SaveLastOpenedDictionaries();
			SaveSettings();
		}

		/// <summary>
		/// Minimized is stored as Normal, matching how the constructor restores the state.
		/// </summary>
		private void SaveSettings()
		{
			Properties.Settings.Default.WindowState = (WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal);
			Properties.Settings.Default.Save();
		}

		private void miAbout_Click(object sender, RoutedEventArgs e)
		{
			new XamlIconViewer.About() { Owner = this }.ShowDialog();
		}

		/// <summary>
		/// Delete goes through RemoveSelectedResource_Click, which picks the Files or dictionary
		/// removal command from the selected node.
		/// </summary>
		private void lbMedia_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Delete :
					RemoveSelectedResource_Click(null, null);
					break;
				default : 
					break;
			}
		}

		/// <summary>
		/// Press point used to measure a drag. The reset value lies far outside the list box, so
		/// any move measured against it passes the drag threshold.
		/// </summary>
		Point mediaMouseDownPoint = new Point(-1000, -1000);

		private void lbMedia_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			mediaMouseDownPoint = e.GetPosition(lbMedia);
			if (Keyboard.IsKeyDown(Key.LeftAlt))
				e.Handled = true;
		}

		/// <summary>
		/// A drag starts when the left button is down, something is selected, the pointer is over a
		/// ListBoxItem and it has moved at least the system drag distance on either axis. Feedback
		/// is one rectangle at 0.3 opacity per selected item that has a generated container,
		/// painted from that container and placed at its offset in lbMedia. Items without a
		/// container get no feedback. Moving off the items resets the press point.
		/// </summary>
		private void lbMedia_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				if (MediaHasSelection())
				{

					if (Utils.HitTest(lbMedia, e.GetPosition(lbMedia), typeof(ListBoxItem)) == null)
					{
						mediaMouseDownPoint = new Point(-1000, -1000);
						return;
					}

					Point p = e.GetPosition(lbMedia);
					if (Math.Abs(p.X - mediaMouseDownPoint.X) >= SystemParameters.MinimumHorizontalDragDistance ||
					Math.Abs(p.Y - mediaMouseDownPoint.Y) >= SystemParameters.MinimumVerticalDragDistance)
					{
						DragDropManager ddm = new DragDropManager(lbMedia);
						List<UIElement> feedbacks = new List<UIElement>();
						List<Point> feedbacksPosition = new List<Point>();
						UIElement el;
						ItemContainerGenerator icg = lbMedia.ItemContainerGenerator;
						Rectangle rect;
						foreach (var item in lbMedia.SelectedItems)
						{
							el = icg.ContainerFromItem(item) as UIElement;
							if (el != null)
							{
								rect = new Rectangle();
								rect.Width = el.RenderSize.Width;
								rect.Height = el.RenderSize.Height;
								VisualBrush vb = new VisualBrush(el);
								rect.Fill = vb;
								rect.Opacity = 0.3;
								feedbacks.Add(rect);
								feedbacksPosition.Add(el.TranslatePoint(new Point(0,0), lbMedia));
							}
						}
						ddm.BeginDrapDrop(feedbacks.ToArray(), lbMedia.SelectedItems, (DragDropEffects.Move | DragDropEffects.Copy), feedbacksPosition.ToArray());
					}
				}
			}
		}

		private void lbMedia_DragOver(object sender, DragEventArgs e)
		{
			Title = e.GetPosition(lbMedia).ToString();
			e.Effects = DragDropEffects.Move;
		}
		/// <summary>
		/// Tree item currently highlighted as a drop target. The highlight is cleared when the
		/// pointer reaches a different item, on drop and on leave.
		/// </summary>
		TreeViewItem dragOverNode;
		/// <summary>
		/// The effect defaults to Move; only over a dictionary node is that node highlighted and
		/// the effect changed to Copy.
		/// </summary>
		private void tvNavigation_DragOver(object sender, DragEventArgs e)
		{
			e.Effects = DragDropEffects.Move;
			Point position = e.GetPosition(this.tvNavigation);
			TreeViewItem tvi = Utils.HitTest(tvNavigation, position, typeof(TreeViewItem)) as TreeViewItem;
			if (dragOverNode != tvi && dragOverNode != null)
			{
				SetIsDragOver(dragOverNode, false);
			}
			if (tvi != null && tvi.DataContext is DictionaryItem)
			{
				dragOverNode = tvi;
				SetIsDragOver(dragOverNode, true);
				e.Effects = DragDropEffects.Copy;
			}
		}

        void SetIsDragOver(DependencyObject target, bool value)
        {
            DragDropManager.SetIsDragOver(target, value);
        }
		
		/// <summary>
		/// Drop sends lbMedia's current selection, not the drag data, to the dictionary under the
		/// pointer. Anywhere else the effect stays None.
		/// </summary>
		private void tvNavigation_Drop(object sender, DragEventArgs e)
		{
			if (dragOverNode != null)
			{
				SetIsDragOver(dragOverNode, false);
			}
			e.Effects = DragDropEffects.None;
			Point position = e.GetPosition(this.tvNavigation);
			TreeViewItem tvi =  Utils.HitTest(tvNavigation, position, typeof(TreeViewItem)) as TreeViewItem;
			if (tvi != null && tvi.DataContext is DictionaryItem)
			{
				e.Effects = DragDropEffects.Copy;
				SendTo(tvi.DataContext as DictionaryItem);
			}
		}

		private void tvNavigation_DragLeave(object sender, DragEventArgs e)
		{
			if (dragOverNode != null)
			{
				SetIsDragOver(dragOverNode, false);
			}
		}

		/// <summary>
		/// Starts at index 1 to skip the Files library. Example: [Files, A, B] stores A and B.
		/// </summary>
		private void SaveLastOpenedLibraries()
		{
			StringCollection list = new StringCollection();
			for (int i = 1; i < LibraryList.Count; i++)
			{
				list.Add(LibraryList[i].FolderName);
			}
			Properties.Settings.Default.LastOpenedFolders = list;
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Only dictionaries that have a file name are remembered; a new, never-saved dictionary is
		/// not restored on the next start.
		/// </summary>
		private void SaveLastOpenedDictionaries()
		{
			StringCollection list = new StringCollection();
			for (int i = 0; i < DictionaryList.Count; i++)
			{
				if (!string.IsNullOrEmpty(DictionaryList[i].FileName))
					list.Add(DictionaryList[i].FileName);
			}
			Properties.Settings.Default.LastOpenedDictionaries = list;
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Saved files that no longer exist are skipped without notice. Runs from the constructor,
		/// before InitializeComponent.
		/// </summary>
		private void LoadLastOpenedDictionaries()
		{
			StringCollection list = Properties.Settings.Default.LastOpenedDictionaries;

			if (list == null || list.Count == 0)
				return;

			DictionaryItem dictionary;
			foreach (var item in list)
			{
				if (File.Exists(item))
				{
					dictionary = OpenDictionary(item);
					DictionaryList.Add(dictionary);
				}
			}
		}

		/// <summary>
		/// Saved folders that no longer exist are skipped. The rest are added after the Files
		/// library.
		/// </summary>
		private void LoadLastOpenedLibraries()
		{
			StringCollection list = Properties.Settings.Default.LastOpenedFolders;

			if (list == null || list.Count == 0)
				return;

			foreach (var item in list)
			{
				if (Directory.Exists(item))
					LibraryList.Add(new LibraryItem(item));
			}
		}

		private DictionaryItem OpenDictionary(string fileName)
		{
			return Utils.LoadDictionary(fileName);
		}

		/// <summary>
		/// Starts true so the first submenu opening builds the send-to entries. It is set again
		/// whenever CreateDictionary adds a dictionary or a close removes one.
		/// </summary>
		bool dictionaryListDirty = true;

		/// <summary>
		/// Double-clicking a dictionary node opens DictionaryCard to edit that dictionary in place,
		/// and the dialog's result is ignored. A drop-target highlight left on a different node is
		/// cleared first.
		/// </summary>
		private void tvNavigation_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Point position = e.GetPosition(this.tvNavigation);
			TreeViewItem tvi = Utils.HitTest(tvNavigation, position, typeof(TreeViewItem)) as TreeViewItem;
			if (dragOverNode != tvi && dragOverNode != null)
			{
                SetIsDragOver(dragOverNode, false);
			}
			if (tvi != null && tvi.DataContext is DictionaryItem)
			{
				DictionaryCard.ShowDialog(this, tvi.DataContext as DictionaryItem);
			}
		}
	}
}
