/*
 * Provides a modal window where the user finds or replaces the audio files of a conversion's
 * target project. The constructor copies the target project's audio list as clones into FileList
 * and binds it to lstAudioFiles. Searches and the dummy checkbox change those clones, while
 * Replace changes the project's own entry and then re-clones it. After each change
 * SetAudioFileListItemsSource rebinds the list and enables OK only when no entry has a blocking
 * status. OK hands the clone list to the target project, Cancel rebuilds the project's list from
 * the source project, and progress and errors go out through the WriteLog event.
 */
using Microsoft.Win32;
using BraviBex.EventHandlers;
using BraviBex.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;

namespace BraviBexControl
{
    /// <summary>
    /// Interaction logic for AudioFileBrowser.xaml
    /// </summary>
    public partial class AudioFileBrowser : Window
    {

        #region Member fields

        /// <summary>
        /// User settings.
        /// </summary>
        private UserSettings _userSettings;
        /// <summary>
        /// The conversion.
        /// </summary>
        private Conversion _conversion;
        /// <summary>
        /// Source project.
        /// </summary>
        private Project _sourceProject;
        /// <summary>
        /// Target project.
        /// </summary>
        private Project _targetProject;
        /// <summary>
        /// Event for writing messages to the log
        /// </summary>
        private WriteLogEventHandler writeLogEventHandler;
        /// <summary>
        /// Event for writing messages to the log
        /// </summary>
        public event WriteLogEventHandler WriteLog
        {
            // Subscribers are kept in the private delegate field instead of a field-like event, so
            // Fire_WriteLog and the search code can invoke writeLogEventHandler directly.
            add
            {
                writeLogEventHandler = (WriteLogEventHandler)Delegate.Combine(writeLogEventHandler, value);
            }
            remove
            {
                // Delegate.Remove returns null once the last subscriber is removed, which is why
                // Fire_WriteLog checks for null before invoking.
                writeLogEventHandler = (WriteLogEventHandler)Delegate.Remove(writeLogEventHandler, value);
            }
        }
        /// <summary>
        /// List of audio files.
        /// </summary>
        private List<AudioFile> _fileList;
        #endregion

        #region Properties

        /// <summary>
        /// The window's working copy of the audio files: the list box binds to it, searches and
        /// dummy handlers change its items, and OK writes it to the target project. Reading returns
        /// the held list itself, not a copy.
        /// </summary>
        public List<AudioFile> FileList
        {
            get { return _fileList; }
            set
            {
                // A non-null value is replaced by a new list holding the result of Clone for each
                // item, so changes made through FileList act on those clones and not on the items
                // of the list passed in; assigning null stores null.
                if (value != null)
                {
                    _fileList = new List<AudioFile>();

                    foreach (AudioFile audioFile in value)
                    {
                        AudioFile _audioFile = (AudioFile)audioFile.Clone();
                        _fileList.Add(_audioFile);
                    }
                }
                else
                {
                    _fileList = null;
                }
            }
        }

        #endregion


        #region Constructor

        /// <summary>
        /// Constructor of the audio file browser.
        /// </summary>
        public AudioFileBrowser()
        {
            // Leaves every field null; the handlers that read settings, conversion, projects or
            // FileList need the other constructor.
            InitializeComponent();
        }
        /// <summary>
        /// Constructor of the audio file browser.
        /// </summary>
        /// <param name="aUserSetting">User settings for the audio file browser.</param>
        /// <param name="aConversion">Conversion that owns all projects and settings.</param>
        public AudioFileBrowser(UserSettings aUserSetting, Conversion aConversion, Project aSourceProject)
        {
            InitializeComponent();
            // Settings come from the conversion, so the dummy checkbox handlers change the
            // settings object the conversion holds.
            _userSettings = aConversion.UserSettings;
            _conversion = aConversion;
            _sourceProject = aSourceProject;
            _targetProject = aConversion.TargetProject;
            // The setter clones the target project's list, so search and dummy changes stay in
            // this window until OK; only Replace reaches the project's entries directly.
            FileList = aConversion.TargetProject.AudioFileList;
            // The list box binds to FileList, the clones, not to the project's list.
            lstAudioFiles.ItemsSource = FileList;
            // Selects the initial search mode radio button from the user settings.
            SetRadioMethod();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fires a write log event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="aText">The logging text</param>
        /// <param name="isError">Determines if a exception occured</param>
        protected void Fire_WriteLog(object sender, string aText, bool isError)
        {
            // The window itself is always passed as sender, whatever sender argument is given;
            // with no subscribers the call does nothing.
            if (writeLogEventHandler != null)
                writeLogEventHandler(this, aText, isError);
        }

        #endregion

        #region Events

        /// <summary>
        /// Searches the audio files in a selected folder.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Each mode works in two passes: collect the names to look for, search the chosen
            // folder once with FindFilesInFolder, then look each name up in the returned
            // collection and, on a hit, set FilePath, read the header with GetHeader and set
            // StatusId to 2. Any exception is logged as an error and the finally block resets the
            // cursor.
            try
            {
                string _filename = string.Empty;
                string _directory = string.Empty;
                FolderBrowserDialog _folderBrowserDialog = new FolderBrowserDialog();
                // The folder dialog starts in the saved search folder when one is set; null or
                // empty leaves the dialog's default.
                if (_userSettings.SearchFolderForAudioFiles != null &&
                _userSettings.SearchFolderForAudioFiles != string.Empty)
                    _folderBrowserDialog.SelectedPath = _userSettings.SearchFolderForAudioFiles;
                // In selected-file mode a missing selection is reported before the folder dialog
                // opens, and the handler returns without searching; the finally block still runs.
                if ((bool)rdSelectedFile.IsChecked)
                {
                    if (lstAudioFiles.SelectedItem == null)
                    {
                        System.Windows.MessageBox.Show(LocalizationProvider.GetLocalizedString("MSGAudioFileNotSelected"),
                        LocalizationProvider.GetLocalizedString("MSGInformation"), MessageBoxButton.OK);
                        return;
                    }
                }

                // Cancelling the folder dialog skips the search and the rebind further down.
                System.Windows.Forms.DialogResult result = _folderBrowserDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The wait cursor stays until the finally block resets it, including when an
                    // exception ends the search.
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    _directory = _folderBrowserDialog.SelectedPath;

                    // Collects the names handed to FindFilesInFolder; the same strings are later
                    // used as keys into the returned collection, so both passes of a mode must
                    // build each name the same way.
                    List<string> _list = new List<string>();
                    if ((bool)rdAllFiles.IsChecked)
                    {
                        Fire_WriteLog(this, LocalizationProvider.GetLocalizedString("MSGSearchingAllAudioFilesInDir") +
                            _directory, false);
                        foreach (AudioFile audioFile in 
                            FileList)
                        {
                            // Entries with StatusId -6 are neither searched nor updated, matching
                            // IsOkButtonActivated, which does not let them block OK.
                            if (audioFile.StatusId != -6)
                            {
                                // With the checkbox checked the full FileName is searched;
                                // otherwise the name is FileBaseName plus ".*", e.g. base name
                                // "intro" gives "intro.*", so several files may come back for one
                                // entry.
                                if ((bool)chkSearchWithFileExtension.IsChecked)
                                {
                                    _filename = audioFile.FileName;
                                }
                                else
                                {
                                    _filename = audioFile.FileBaseName + ".*";
                                }
                                _list.Add(_filename);
                            }
                        }

                        // One call searches the folder for every collected name at once.
                        NameValueCollection _coll = HelperMethods.FindFilesInFolder(_list, _directory);
                        Fire_WriteLog(this, LocalizationProvider.GetLocalizedString("MSGCompareAudioFilesInDir") +
                            _directory, false);
                        // The second pass rebuilds each name exactly as the first pass did, so it
                        // equals the key stored in the collection.
                        foreach (AudioFile audioFile in FileList)
                        {
                            if (audioFile.StatusId != -6)
                            {
                                if ((bool)chkSearchWithFileExtension.IsChecked)
                                {
                                    _filename = audioFile.FileName;
                                }
                                else
                                {
                                    _filename = audioFile.FileBaseName + ".*";
                                }
                                // NameValueCollection.GetValues returns null when nothing is
                                // stored under the key; such entries keep their path and status
                                // and are not logged.
                                string[] filesFound = _coll.GetValues(_filename);
                                if (filesFound != null)
                                {
                                    // With several matches the first array element wins and both
                                    // the ambiguity and the chosen path are logged; e.g. hits
                                    // "A\intro.wav" and "B\intro.pcm" give FilePath "A\intro.wav".
                                    if (filesFound.Length > 1)
                                    {
                                        Fire_WriteLog(this,
                                        LocalizationProvider.GetLocalizedString("MSGMultipleFilesFound") + _filename +
                                        LocalizationProvider.GetLocalizedString("MSGInDir") +
                                        _directory, false);
                                        Fire_WriteLog(this,
                                        LocalizationProvider.GetLocalizedString(
                                        "MSGUseFirstFileInList") + filesFound[0], false);
                                        // FilePath is set before GetHeader reads from it, and
                                        // StatusId 2 only after; if GetHeader throws, the status
                                        // stays as it was and the catch ends the whole search,
                                        // leaving later entries untouched.
                                        audioFile.FilePath = filesFound[0];
                                        audioFile.GetHeader(audioFile.FilePath);
                                        audioFile.StatusId = 2;
                                    }
                                    else if (filesFound.Length == 1)
                                    {
                                        Fire_WriteLog(this, LocalizationProvider
                                        .GetLocalizedString("MSGFileFound") +
                                        _filename
                                        + LocalizationProvider.GetLocalizedString("MSGAtPath") +
                                        filesFound[0], false);
                                        audioFile.FilePath = filesFound[0];
                                        audioFile.GetHeader(audioFile.FilePath);
                                        audioFile.StatusId = 2;
                                  }
                                  else
                                  {
                                        // Reached only when GetValues returns an empty array.
                                        Fire_WriteLog(this,
                                        _filename +
                                        LocalizationProvider.GetLocalizedString("MSGFileNotFound") +
                                        _directory, false);
                                  }
                                }
                            }
                        }
                    }
                    else if ((bool)rdAllMissingFiles.IsChecked)
                    {
                        // In this mode only entries with StatusId -1 are looked up and updated.
                        Fire_WriteLog(this, LocalizationProvider.GetLocalizedString("MSGSearchAllMissingFiles") +
                            _directory, false);
                        foreach (AudioFile audioFile in FileList)
                        {
                            if (audioFile.StatusId == -1)
                            {
                                if ((bool)chkSearchWithFileExtension.IsChecked)
                                    _filename = audioFile.FileName;
                                else
                                    _filename = audioFile.FileBaseName + ".*";
                            }
                            _list.Add(_filename);
                        }

                        NameValueCollection _coll = HelperMethods.FindFilesInFolder(_list, _directory);
                        Fire_WriteLog(this, LocalizationProvider.GetLocalizedString("MSGCompareAllMissingFiles") + _directory,
                            false);

                        // The second pass looks up only the StatusId -1 entries, with the same
                        // name rules as above.
                        foreach (AudioFile audioFile in FileList)
                        {
                            if (audioFile.StatusId == -1)
                            {
                                if ((bool)chkSearchWithFileExtension.IsChecked)
                                    _filename = audioFile.FileName;
                                else
                                    _filename = audioFile.FileBaseName + ".*";

                                string[] filesFound = _coll.GetValues(_filename);
                                if (filesFound != null)
                                {
                                    if (filesFound.Length > 1)
                                    {
                                        Fire_WriteLog(this,
                                        LocalizationProvider.GetLocalizedString("MSGMultipleFilesFound") + _filename +
                                        LocalizationProvider.GetLocalizedString("MSGInDir") +
                                        _directory, false);
                                        writeLogEventHandler(this,
                                        LocalizationProvider.GetLocalizedString("MSGUseFirstFileInList") + filesFound[0], false);
                                        audioFile.FilePath = filesFound[0];
                                        audioFile.GetHeader(audioFile.FilePath);
                                        audioFile.StatusId = 2;
                                    }
                                    else if (filesFound.Length == 1)
                                    {
                                        Fire_WriteLog(this, LocalizationProvider
                                            .GetLocalizedString("MSGFileFound") + _filename
                                            + LocalizationProvider.GetLocalizedString("MSGAtPath") + filesFound[0],
                                            false);
                                        audioFile.FilePath = filesFound[0];
                                        audioFile.GetHeader(audioFile.FilePath);
                                        audioFile.StatusId = 2;
                                    }
                                    else
                                    {
                                        Fire_WriteLog(this, _filename + 
                                            LocalizationProvider.GetLocalizedString("MSGFileNotFound") + _directory, false);
                                    }
                                }

                            }
                            else
                            {
                                // Entries whose StatusId is not -1 are only logged and keep their
                                // current path and status.
                                Fire_WriteLog(this, _filename + 
                                    LocalizationProvider.GetLocalizedString("MSGFileWasFound") + _directory, false);
                            }
                        }
                    }
                    else if ((bool)rdSelectedFile.IsChecked)
                    {
                        // The selected item is FileList's clone, so a match updates the window's
                        // copy, not the project entry; the selection check before the folder
                        // dialog guarantees it is not null.
                        AudioFile selectedAudioFile = (AudioFile)lstAudioFiles.SelectedItem;
                        if ((bool)chkSearchWithFileExtension.IsChecked)
                            _filename = selectedAudioFile.FileName;
                        else
                            _filename = selectedAudioFile.FileBaseName + ".*";

                        Fire_WriteLog(this, LocalizationProvider.GetLocalizedString("MSGSearchForFile") + _filename + 
                            LocalizationProvider.GetLocalizedString("InText") + _directory, false);

                        // The list holds just this one name, so the collection can only answer for
                        // it.
                        _list.Add(_filename);
                        NameValueCollection _coll = HelperMethods.FindFilesInFolder(_list, _directory);
                        Fire_WriteLog(this, LocalizationProvider.GetLocalizedString("MSGSearchForFile") + _filename +
                            LocalizationProvider.GetLocalizedString("InText") + _directory, false);

                        // Same lookup rules as the other modes: null leaves the entry unchanged,
                        // several hits use the first.
                        string[] filesFound = _coll.GetValues(_filename);
                        if (filesFound != null)
                        {
                            if (filesFound.Length > 1)
                            {
                                Fire_WriteLog(this, LocalizationProvider.GetLocalizedString("MSGMultipleFilesFound") + _filename +
                                LocalizationProvider.GetLocalizedString("MSGInDir") + _directory, false);
                                writeLogEventHandler(this, LocalizationProvider.GetLocalizedString("MSGUseFirstFileInList") + 
                                    filesFound[0], false);
                                selectedAudioFile.FilePath = filesFound[0];
                                selectedAudioFile.GetHeader(selectedAudioFile.FilePath);
                                selectedAudioFile.StatusId = 2;
                            }
                            else if (filesFound.Length == 1)
                            {
                                Fire_WriteLog(this, LocalizationProvider.GetLocalizedString("MSGFileFound") +  _filename 
                                    + LocalizationProvider.GetLocalizedString("MSGAtPath") + filesFound[0], false);
                                selectedAudioFile.FilePath = filesFound[0];
                                selectedAudioFile.GetHeader(selectedAudioFile.FilePath);
                                selectedAudioFile.StatusId = 2;
                            }
                            else
                            {
                                Fire_WriteLog(this,_filename + LocalizationProvider.GetLocalizedString("MSGFileNotFound") + 
                                    _directory, false);
                            }
                        }
                    }
                    // Rebinding shows the changed statuses and recomputes whether OK is enabled.
                    SetAudioFileListItemsSource();
                }
            }
            catch (Exception ex)
            {
                // The localized message and then the exception text are logged, both flagged as
                // errors.
                Fire_WriteLog(this,LocalizationProvider.GetLocalizedString("MSGExceptionAudioFile"), true);
                Fire_WriteLog(this,ex.Message,true);
            }
            finally
            {
                // Runs on every exit, including the early return for a missing selection and a
                // cancelled dialog, and sets the arrow cursor explicitly.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Replaces the selected audio file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnReplaceFile_Click(object sender, RoutedEventArgs e)
        {
            // The selected index is used on the project's list, which relies on FileList and the
            // project's list having the same order and length, as they do after the constructor
            // and TestReplacement_Click clone one from the other. Without a selection nothing
            // happens.
            if (lstAudioFiles.SelectedIndex >= 0)
            {
                // The list shows clones; Replace acts on the project's entry at the same place.
                AudioFile audioFile = _targetProject.AudioFileList[lstAudioFiles.SelectedIndex];
                // A null entry in the project's list gets an error box instead of a file dialog.
                if (audioFile != null)
                {
                    Microsoft.Win32.OpenFileDialog _openFileDialog = new Microsoft.Win32.OpenFileDialog();
                    if (_userSettings.SearchFolderForAudioFiles != null &&
                    _userSettings.SearchFolderForAudioFiles != string.Empty)
                        _openFileDialog.InitialDirectory = _userSettings.SearchFolderForAudioFiles;
                    // Three filter choices, with WAV first and therefore shown by default.
                    _openFileDialog.Filter = "WAV (*.wav)|*.wav|PCM (*.pcm)|*.pcm|All Files (*.*)|*.*";

                    // ShowDialog returns a nullable bool; only true, a confirmed choice, goes on.
                    bool? result = _openFileDialog.ShowDialog();
                    if (result == true)
                    {
                        string _fileName = _openFileDialog.FileName;
                        // The first attempt passes false; 0 is treated as success, and any other
                        // value goes to ReplaceFileOrAddAudioFile, which may retry with true.
                        int _retval = _targetProject.ReplaceAudioFile(audioFile, _fileName, false);
                        if (_retval != 0)
                        {
                            ReplaceFileOrAddAudioFile(_retval, audioFile, _fileName);

                        }
                        else
                        {
                            // Passing true makes the selected clone be re-made from the project
                            // entry that Replace changed.
                            SetAudioFileListItemsSource(true);
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(LocalizationProvider.GetLocalizedString("MSGSelectedAudioFileCouldNotBeLoaded"),
                        LocalizationProvider.GetLocalizedString("MSGCaptionError"), MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Reports a failed replacement and replaces the file anyway, if the user confirms.
        /// </summary>
        /// <param name="audioFile"></param>
        private void ReplaceFileOrAddAudioFile(int errorCode, AbstractFile audioFile, string fileName)
        {
            // Codes 1, 3 and 4 only show an information box; 2 and 5 ask Yes or No and on Yes call
            // ReplaceAudioFile again with true; any other code shows nothing. A non-zero result of
            // that retry calls this method again, so e.g. a retry returning 5 brings up the code 5
            // prompt.
            if (errorCode == 1)
            {
                System.Windows.MessageBox.Show(LocalizationProvider.GetLocalizedString("MSGAudioFileWasNotReplaced3Title") +
                LocalizationProvider.GetLocalizedString("MSGAudioFileWasNotReplaced3SubTitle"),
                LocalizationProvider.GetLocalizedString("MSGInformation"), MessageBoxButton.OK);
            }
            else if (errorCode == 3)
            {
                System.Windows.MessageBox.Show(LocalizationProvider.GetLocalizedString("MSGAudioFileWasNotReplaced4Title") +
                LocalizationProvider.GetLocalizedString("MSGAudioFileWasNotReplaced4SubTitle"),
                LocalizationProvider.GetLocalizedString("MSGInformation"), MessageBoxButton.OK);
            }
            else if (errorCode == 4)
            {
                System.Windows.MessageBox.Show(LocalizationProvider.GetLocalizedString("MSGAudioFileWasNotReplaced5Title"),
                LocalizationProvider.GetLocalizedString("MSGInformation"), MessageBoxButton.OK);
            }
            else if (errorCode == 2)
            {
                MessageBoxResult _messageBoxResult =
                System.Windows.MessageBox.Show(LocalizationProvider.GetLocalizedString("MSGAudioFileWasNotReplaced1Title") + fileName +
                LocalizationProvider.GetLocalizedString("MSGAudioFileWasNotReplaced1SubTitle"),
                LocalizationProvider.GetLocalizedString("MSGCaptionError"), MessageBoxButton.YesNo);
                // On No nothing changes and the list is not rebound.
                if (_messageBoxResult == MessageBoxResult.Yes)
                {
                    // The cast is back to AudioFile; audioFile is the project entry passed in from
                    // btnReplaceFile_Click.
                    int _retval = _targetProject.ReplaceAudioFile((AudioFile)audioFile, fileName, true);
                    if (_retval != 0)
                    {
                        ReplaceFileOrAddAudioFile(_retval, audioFile, fileName);
                    }
                    else
                    {
                        // Success re-clones the selected entry from the changed project entry.
                        SetAudioFileListItemsSource(true);
                    }
                }
            }
            else if (errorCode == 5)
            {
                // Same flow as code 2, with its own message text.
                MessageBoxResult _messageBoxResult =
                System.Windows.MessageBox.Show(LocalizationProvider.GetLocalizedString("MSGAudioFileWasNotReplaced2Title") + fileName +
                LocalizationProvider.GetLocalizedString("MSGAudioFileWasNotReplaced2SubTitle"),
                LocalizationProvider.GetLocalizedString("MSGCaptionError"), MessageBoxButton.YesNo);
                if (_messageBoxResult == MessageBoxResult.Yes)
                {
                    int _retval = _targetProject.ReplaceAudioFile((AudioFile)audioFile, fileName, true);
                    if (_retval != 0)
                    {
                        ReplaceFileOrAddAudioFile(_retval, audioFile, fileName);
                    }
                    else
                    {
                        SetAudioFileListItemsSource(true);
                    }
                }
            }
        }
        /// <summary>
        /// Activates the audio file list: FileList, the clones a search updates and OK hands back.
        /// After a Replace (aReplaced) the selected clone is made again from the project's entry,
        /// which Replace changed in place.
        /// </summary>
        void SetAudioFileListItemsSource(bool aReplaced = false)
        {
            // The index is read first because detaching the ItemsSource clears the selection,
            // after which SelectedIndex is -1. It is only used when aReplaced is true.
            int index = lstAudioFiles.SelectedIndex;
            // The ItemsSource is detached before FileList changes, so the view never binds to a
            // list that is being changed.
            lstAudioFiles.ItemsSource = null;
            if (aReplaced)
                FileList[index] = (AudioFile)_targetProject.AudioFileList[index].Clone();
            lstAudioFiles.ItemsSource = FileList;
            // Refresh redraws the items so changed properties of items already in the list show.
            lstAudioFiles.Items.Refresh();
       
            // OK is enabled exactly when IsOkButtonActivated returns true.
            if (IsOkButtonActivated())
                this.btnOk.IsEnabled = true;
            else
                this.btnOk.IsEnabled = false;
        }

        /// <summary>
        /// Checks if the ok button is activated.
        /// </summary>
        /// <returns></returns>
        private bool IsOkButtonActivated()
        {
            // Starts true, so an empty list enables OK and the loop stops at the first blocking
            // entry; e.g. statuses {2, -6, 0} give true, while {2, -1} give false at the -1.
            bool retval = true;
            foreach (AudioFile audioFile in FileList)
            {
                if (audioFile.StatusId < 0 && audioFile.StatusId != -6)
                {
                    retval = false;
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// Rebuilds the audio file list of the target project from the source project.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TestReplacement_Click(object sender, RoutedEventArgs e)
        {
            // The target project's list is emptied before the source project's
            // SetTargetProjectAudio is called; whatever the target list holds afterwards is cloned
            // into FileList.
            _targetProject.AudioFileList = new List<AudioFile>();
            _sourceProject.SetTargetProjectAudio();
            // Cloning again keeps the window working on copies, and the project entries here
            // replace any that Replace had changed.
            FileList = _targetProject.AudioFileList;
            lstAudioFiles.ItemsSource = FileList;
            // Rebinds the list and recomputes the OK state for the rebuilt entries.
            SetAudioFileListItemsSource();
        }
        /// <summary>
        /// Cancels the audio file browser.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The project's list is rebuilt because Replace may already have changed project
            // entries in place; the null event args are not read by TestReplacement_Click.
            TestReplacement_Click(this, null);
            // DialogResult false tells the caller the changes were cancelled.
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// Closes the audio file browser.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // ItemsSource is always FileList here, so the project takes this window's clone list
            // itself, with search results, dummies and re-cloned replacements.
            _targetProject.AudioFileList = (List<AudioFile>)lstAudioFiles.ItemsSource;
            Close();
        }

        /// <summary>
        /// Sets the radio method of audio file conversion.
        /// </summary>
        void SetRadioMethod()
        {
            // The flags are checked in the order all, missing, selected, and the first true one
            // wins; if none is true this method checks no radio button, and a search then opens
            // the folder dialog but runs no mode.
            if (_userSettings.SearchForAllAudioFiles == true)
                rdAllFiles.IsChecked = true;
            else if (_userSettings.SearchForMissingAudioFiles == true)
                rdAllMissingFiles.IsChecked = true;
            else if (_userSettings.SearchForSelectedFile == true)
                rdSelectedFile.IsChecked = true;
        }

        /// <summary>
        /// Creates dummies for the missing files when the checkbox Create Dummies is checked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void chkCreateDummies_Checked(object sender, RoutedEventArgs e)
        {
            try{
                // The setting is recorded first, so it stays set even when _conversion is null or
                // SetDummyFiles throws.
                _userSettings.CreateDummiesForMissingFiles = true;

                if (_conversion != null)
                {
                    // The settings are written back to the conversion before SetDummyFiles, which
                    // is given FileList, the window's clones, not the project's list.
                    _conversion.UserSettings = _userSettings;
                    _conversion.SetDummyFiles(FileList);
                    // Rebinding shows the changed entries and recomputes whether OK is enabled.
                    SetAudioFileListItemsSource();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the checkbox stays checked.
                Fire_WriteLog(this, LocalizationProvider.GetLocalizedString("MSGCreateDummies"), true);
                Fire_WriteLog(this, ex.Message, true);
            }
            
        }

        /// <summary>
        /// Resets the dummy files when the checkbox Create Dummies is unchecked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void chkCreateDummies_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
            // Mirrors the Checked handler, clearing the setting first and then calling
            // ResetDummyFiles on the window's clones.
            _userSettings.CreateDummiesForMissingFiles = false;
            if (_conversion != null)
            {
                _conversion.ResetDummyFiles(FileList);
                SetAudioFileListItemsSource();
            }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the checkbox stays unchecked.
                Fire_WriteLog(this, LocalizationProvider.GetLocalizedString("MSGResetDummyFiles"), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
        #endregion
    }
}
