/*
 * Loads a project file in one of several recognised formats into a Project model, lets the user
 * pick a target format and audio options, and hands a prepared Conversion to a ProgressWindow that
 * runs it. A project is opened through UpdateSourceprojectFilename, or straight from the Loaded
 * handler when the window is built with paths. In both cases OpenAndLoadProject creates the model
 * for the detected type, loads it and enables only the target formats that CanConvert allows.
 * Choosing a target format builds newProject and NewConversion, and AssignUserInput then fills the
 * conversion panel from both models. User settings are read from and written to XML files in the
 * application folder, and other settings files there appear as shortcuts. SetConvertButton is
 * called after most changes and enables conversion only when the folders, the project name and the
 * audio file states pass its checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using BraviBex.EventHandlers;
using BraviBex.Formats;
using BraviBex.Model;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Forms = System.Windows.Forms;
using Track = BraviBex.Model.Track;
using System.Diagnostics;


namespace BraviBexControl
{
    /// <summary>
    /// Interaction logic for BraviBex.xaml
    /// </summary>
    public partial class BraviBexWindow : Window
    {
        /// <summary>
        /// Set only by the path constructor to the host's target path. Its directory becomes the
        /// default target project location in the Loaded handler and in
        /// cmbTargetFormatsSelectionChanged.
        /// </summary>
        private string    sSaveSettingsPath;
        /// <summary>
        /// Path of the source project to open. It is assigned before OpenAndLoadProject runs,
        /// because that method reads it for type detection, loading and log text.
        /// </summary>
        private string sSetLocalPath;
        /// <summary>
        /// Model of the source project. The switch in OpenAndLoadProject replaces it as soon as a
        /// type is recognised, so a later failure in that method still leaves the new model here.
        /// </summary>
        private Project oProject;
        /// <summary>
        /// Created on the first OpenAndLoadProject call and reused for every later project and
        /// conversion. It receives this window's messages, the model's progress and, at conversion
        /// time, NewConversion.
        /// </summary>
        private ProgressWindow progressWindow;
        /// <summary>
        /// Remembers the hand-picked audio folder while the standard-folder option is on, so
        /// unchecking that option can restore it.
        /// </summary>
        private string lastTargetAudioFolder = string.Empty;
        /// <summary>
        /// Current settings object. Each SetUserSettings call replaces it with a new instance and
        /// binds it to panelConversion, so earlier references, such as NewConversion.UserSettings,
        /// must be refreshed by hand.
        /// </summary>
        private UserSettings oUserSettings;
        /// <summary>
        /// Folder of the executing assembly. The default settings file and all shortcut settings
        /// files are read from and written to this folder.
        /// </summary>
        private string strAppPath;
        private string allowedExtensions;
        /// <summary>
        /// Rebuilt on every target format change from the source project and the current settings.
        /// SetChange hands it to the progress window to run.
        /// </summary>
        private Conversion NewConversion;
        /// <summary>
        /// Empty model of the chosen target format from CreateNewPrject. It stays null when the
        /// selected index has no case there, and most of the conversion panel code reads it.
        /// </summary>
        private Project newProject;
        /// <summary>
        /// Collection behind lstShortCuts. SearchFilesInFolder fills it at load time, and
        /// AddShortcut_Click and RemoveShortcut_Click change it.
        /// </summary>
        private Shortcuts shortcuts = new Shortcuts();
        /// <summary>
        /// True only when the path constructor is used. It makes the Loaded handler open the source
        /// at once, makes the target path the default location, and sets source-folder defaults
        /// when no settings file exists.
        /// </summary>
        private bool noSupportedFormat = false;
        /// <summary>
        /// Index of the last tab chosen, 0 or 1, as recorded by tabChangedSelected. It is -1 until
        /// a tab change happens.
        /// </summary>
        private int tabChanged = -1;
        /// <summary>
        /// Index of the target format to show. The path constructor sets it from its format
        /// argument, and SetTargetFormat sets it to the saved index or to -1 when that index cannot
        /// be converted to.
        /// </summary>
        private int lastTargetFormat;
        /// <summary>
        /// Exposes the shared progress window. If a window is assigned here before any project is
        /// opened, OpenAndLoadProject uses it instead of creating one.
        /// </summary>
        public ProgressWindow ProgressWindow
        {
            get { return progressWindow; }
            set { progressWindow = value; }
        }

        /// <summary>
        /// Event that gets fired in case of a log message
        /// </summary>
        public event WriteLogEventHandler WriteLog;



        /// <summary>
        /// Leaves noSupportedFormat false, so the Loaded handler only fills the lists and
        /// shortcuts. Opening a project is left to the file dialog handler.
        /// </summary>
        public BraviBexWindow()
        {
            this.oProject = null;
            this.progressWindow = null;
            this.lastTargetAudioFolder = string.Empty;
            // Only the directory part of the assembly location is kept. For example, an assembly
            // at "C:\App\x.dll" gives "C:\App".
            this.strAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            this.allowedExtensions = Properties.Resources.braviBexFileExtension;
            InitializeComponent();

        }

        /// <summary>
        /// The constructor that takes paths sets noSupportedFormat, so the Loaded handler opens the
        /// source path at once and derives the default output location from the target path. The
        /// format argument is kept to preselect the target format once the project is loaded.
        /// </summary>
        public BraviBexWindow(string aSourceFilePath, string aTargetFilePath, int aFormat)
        {
            this.oProject = null;
            this.progressWindow = null;
            this.lastTargetAudioFolder = string.Empty;
            this.strAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            this.allowedExtensions = Properties.Resources.braviBexFileExtension;
            this.noSupportedFormat = true;
            InitializeComponent();
            // These paths are assigned after InitializeComponent. Nothing reads them until the
            // Loaded handler runs, which happens after construction.
            this.sSetLocalPath = aSourceFilePath;
            this.sSaveSettingsPath = aTargetFilePath;
            this.lastTargetFormat = aFormat;
        }

        /// <summary>
        /// Fills the target format combo and wires up the shortcut list. In path mode it also opens
        /// the source project and preselects the host's format.
        /// </summary>
        private void btnSetFormat_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBoxItem item;
            // Items are added in list order, so a combo index is the position in this list.
            // CanConvert and CreateNewPrject both take that position as the target format ID.
            foreach (string format in FormatInfo.GetConversionTargetFormatsInList())
            {
                item = new ComboBoxItem();
                item.Content = format;
                cmbTargetFormats.Items.Add(item);
            }

            if (this.noSupportedFormat)
            {
                // Opens sSetLocalPath. Unlike UpdateSourceprojectFilename, this path does not
                // build the track tree, and it does not check the saved target format against the
                // source.
                OpenAndLoadProject();
                tvTracks.DataContext = this.oProject;
                gridProjectProperties.DataContext = this.oProject;
                // Loading the default settings here makes oUserSettings non-null.
                // cmbTargetFormatsSelectionChanged therefore skips its own default-location step
                // when the index is set below.
                SetUserSettings();
                // The host's target path gives the target location.
                txtTargetProjectLocation.Text = Path.GetDirectoryName(this.sSaveSettingsPath);
                // Setting the index raises cmbTargetFormatsSelectionChanged, which builds
                // newProject and NewConversion for this format and fills the conversion panel.
                cmbTargetFormats.SelectedIndex = this.lastTargetFormat;
                SetConvertButton();
            }
            // Lists the shortcut settings files in the application folder in both modes.
            SearchFilesInFolder(strAppPath);

            this.shortcuts.ItemsUpdated += this.Shortcuts_UpdatedByShortcsList;
            // ItemsSource is bound after the handler is attached, so the list shows the collection
            // that SearchFilesInFolder has just filled.
            lstShortCuts.ItemsSource = this.shortcuts;
        }

        /// <summary>
        /// Reloads the default settings, then reselects the saved target format only when
        /// CanConvert allows it from the source format. Otherwise it clears the selection.
        /// </summary>
        private void SetTargetFormat()
        {
            // Replaces oUserSettings with a fresh read of the default file. That call may already
            // change cmbTargetFormats.SelectedIndex on its own.
            SetUserSettings();

            int oldFormatIndex;
            // AVR-based sources map to the Pro Tools entry when checking whether
            // conversion is allowed. The same mapping appears in OpenAndLoadProject and
            // OnWorkerCompleted.
            if (this.oProject.Format.Contains("AVR"))
                oldFormatIndex = FormatInfo.GetKnownFileFormatDescriptions().IndexOf(FormatInfo.FormatStringProTools7);
            else
                oldFormatIndex = FormatInfo.GetTargetProjectID(this.oProject);

            // When CanConvert rejects the pair, the selection becomes -1, and SetConvertButton
            // then keeps the convert button disabled.
            if (this.oUserSettings != null &&
                FormatInfo.CanConvert(oldFormatIndex, this.oUserSettings.TargetFormatIndex))
            {
                this.lastTargetFormat = this.oUserSettings.TargetFormatIndex;
                // Changing SelectedIndex raises cmbTargetFormatsSelectionChanged, which rebuilds
                // the target project for this index.
                cmbTargetFormats.SelectedIndex = this.oUserSettings.TargetFormatIndex;
            }
            else
            {
                this.lastTargetFormat = -1;
                cmbTargetFormats.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Raises WriteLog with this window as sender, whatever sender is passed in. With no
        /// subscribers the message is dropped, and isError marks error lines.
        /// </summary>
        protected void Fire_WriteLog(object sender, String aText, bool isError)
        {
            if (WriteLog != null)
                WriteLog(this, aText, isError);
        }

        /// <summary>
        /// Sets a wait cursor, opens the file and, only on success, rebinds the views, rebuilds the
        /// track tree, restores the target format and updates the convert button.
        /// </summary>
        private void UpdateSourceprojectFilename(string filename)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            this.sSetLocalPath = filename;
            // SetTargetFormat runs before SetConvertButton because the button depends on a target
            // format being selected.
            if (OpenAndLoadProject())
            {
                gridProjectProperties.DataContext = this.oProject;
                tvTracks.DataContext = this.oProject;
                AddCheckBoxes();
                SetTargetFormat();
                SetConvertButton();
            }
            // OpenAndLoadProject already resets the cursor in its finally block, so this line
            // covers the case where it returns without running that block's effect last.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Detects the format of sSetLocalPath, creates the matching model, asks the user about
        /// sequences or layout where the format needs it, then loads and checks the project. It
        /// enables only the target formats reachable from the source. It returns true only when
        /// Load succeeded and none of the later checks stopped it. Every exception is logged and
        /// gives false.
        /// </summary>
        private bool OpenAndLoadProject()
        {
            try
            {

                string appChosen = null;

                // Created once and subscribed to this window and to ConversionFinished. Later
                // calls reuse the same instance.
                if (this.progressWindow == null)
                {
                    this.progressWindow = new ProgressWindow(false);
                    this.progressWindow.Owner = this;
                    this.progressWindow.SubscribeWindowToView(this);
                    this.progressWindow.ConversionFinished += this.ProgressWindow_ConversionFinished;
                }


                // An empty string means the type is not recognised. The else branch logs it and
                // fails.
                string strType = FormatInfo.GetType(this.sSetLocalPath);

                if (strType != String.Empty)
                {

                    // The case labels are FormatInfo's names for what FormatInfo.GetType returns.
                    // Any other text falls to default, which logs and fails.
                    switch (strType)
                    {
                        case FormatInfo.FormatStringSSamplitude:
                            this.oProject = new SAMplitude();
                            break;
                        case FormatInfo.FormatStringSSoundScape:
                            this.oProject = new Soundscape();
                            break;
                        case FormatInfo.FormatStringSSoundScape_Native:
                            this.oProject = new Soundscapev6x();
                            break;
                        case FormatInfo.FormatStringAppleXML:
                            this.oProject = new AppleXML();
                            break;
                        case FormatInfo.FormatStringSteinbergXML:
                            this.oProject = new SteinbergXML();
                            break;
                        // The same SteinbergXML type is built with true for this case, and that
                        // argument is all that separates it from the case above.
                        case FormatInfo.FormatIDSteinbergXMLH:
                            this.oProject = new SteinbergXML(true);
                            break;
                        case FormatInfo.FormatStringProTools7:
                            this.oProject = new ProToolsv7();
                            break;
                        // Both cases use one model type, so Format is set by hand to keep the
                        // source name that later checks and the UI read.
                        case FormatInfo.FormatStringCubase:
                            this.oProject = new SteinbergNative();
                            this.oProject.Format = FormatInfo.FormatStringCubase;
                            break;
                        case FormatInfo.FormatStringNuendo:
                            this.oProject = new SteinbergNative();
                            this.oProject.Format = FormatInfo.FormatStringNuendo;
                            break;
                        case FormatInfo.FormatStringSonar:
                            this.oProject = new Sonar();
                            break;
                        default:
                            Fire_WriteLog(this, this.sSetLocalPath + Properties.Resources.formatNotRecognized, true);
                            return false;
                    }
                }
                else
                {
                    Fire_WriteLog(this, this.sSetLocalPath + Properties.Resources.formatNotRecognized, true);
                    return false;
                }

                // GetType equality matches only this exact type, not subclasses. The same holds
                // for the other type checks in this method.
                if (this.oProject.GetType() == typeof(AppleXML))
                {
                    // When the file holds more than one sequence, the user picks one. If the
                    // dialog is cancelled or only one sequence exists, appChosen stays null and is
                    // passed to Load as is.
                    List<string> lstSequences = ((AppleXML)this.oProject).CheckNumberOfSequences(this.sSetLocalPath);
                    if (lstSequences.Count > 1)
                    {
                        SequenceChooser seqChooser = new SequenceChooser(lstSequences);

                        bool? result = seqChooser.ShowDialog();
                        if (result == true)
                        {
                            appChosen = seqChooser.SelectedSequence;
                        }
                    }
                }

                if (this.oProject.GetType() == typeof(SteinbergXML))
                {
                    // A non-empty result from DetectTimeSignature is shown as a message, and
                    // opening stops before anything is loaded.
                    string ts = this.oProject.DetectTimeSignature(this.sSetLocalPath);
                    if (ts != string.Empty)
                    {
                        MessageBox.Show(ts);
                        return false;
                    }
                }

                // The model is connected to the progress window before loading starts, so Load can
                // report to it.
                this.progressWindow.SubscribeModelToView(this.oProject);

                this.progressWindow.StartProgress();

                bool loaded = this.oProject.Load(this.sSetLocalPath, appChosen);
                if (loaded)
                {
                    // For both Soundscape types, muted or unassigned parts open the
                    // SoundscapeLayout dialog with the progress stopped and an arrow cursor. After
                    // OK the file is loaded again. After cancel the first load is kept.
                    if (this.oProject.GetType() == typeof(Soundscapev6x) ||
                        this.oProject.GetType() == typeof(Soundscape))
                    {
                        if (((ISoundscape)this.oProject).NrMutedParts > 0 ||
                            ((ISoundscape)this.oProject).NrUnassignedParts > 0)
                        {
                            this.progressWindow.StopProgress();
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            SoundscapeLayout layoutScreen = new SoundscapeLayout(this.oProject);


                            bool? result = layoutScreen.ShowDialog();


                            if (result.Value == true)
                            {
                                this.progressWindow.StartProgress();
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                // The second load uses the same path and sequence after the dialog
                                // has been given the model. Its failure ends the method with
                                // false.
                                if (!this.oProject.Load(this.sSetLocalPath, appChosen))
                                {
                                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                    return false;
                                }
                            }
                        }

                    }

                    // A TimeBase of 2 is answered with FormatInfo.TickBasedMessage, and the method
                    // returns false.
                    if (this.oProject.TimeBase == 2)
                    {
                        MessageBox.Show(FormatInfo.TickBasedMessage);
                        return false;
                    }

                    // Missing audio files are resolved every time, and missing video files only
                    // when the project has video tracks.
                    this.oProject.UpdateMissingAudioFiles();
                    if (this.oProject.VideoTrackCount > 0)
                        this.oProject.UpdateMissingVideoFiles();

                    // Clip names are made unique before the empty-project check and before
                    // overlaps are handled.
                    this.oProject.MakeClipNamesUnique();

                    // Fails only when both the audio and the video clip lists are empty. One clip
                    // of either kind lets loading continue.
                    if (this.oProject.ClipList.Count == 0 && this.oProject.VideoClipList.Count == 0)
                    {
                        MessageBox.Show(Properties.Resources.noActiveTracksInProject);
                        return false;
                    }

                    this.oProject.HandleOverlappingClips();

                    // The source format ID is checked against every combo position. For example,
                    // if CanConvert(ID, 3) is false, the fourth target entry is greyed out but
                    // stays in the list.
                    int oldTargetFormatProjectID = 0;

                    if (this.oProject.Format.Contains("AVR"))
                        oldTargetFormatProjectID = FormatInfo.GetKnownFileFormatDescriptions().IndexOf(FormatInfo.FormatStringProTools7);
                    else
                        oldTargetFormatProjectID = FormatInfo.GetTargetProjectID(this.oProject);

                    for (int i = 0; i < cmbTargetFormats.Items.Count; i++)
                    {

                        ComboBoxItem item = (ComboBoxItem)cmbTargetFormats.Items[i];

                        if (!FormatInfo.CanConvert(oldTargetFormatProjectID, i))
                        {
                            if (item.IsEnabled)
                                item.IsEnabled = false;
                        }
                        else
                        {
                            if (!item.IsEnabled)
                                item.IsEnabled = true;
                        }

                    }
                }

                // When Load returns false, the progress stops and the method reports failure.
                this.progressWindow.StopProgress();

                // True only when the last Load succeeded and no check above returned early.
                return loaded;
            }
            catch (Exception ex)
            {
                // Both the path and the exception text go to the log. The finally block still
                // resets the cursor on this path and on every early return.
                Fire_WriteLog(this, "Exception in OpenAndLoadProject() for: " + this.sSetLocalPath, true);
                Fire_WriteLog(this, ex.Message, true);
                return false;
            }
            finally
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Hides pbConversion when a conversion ends with an error and shows it otherwise. The
        /// change is queued through the Dispatcher, so it runs on the window's thread whichever
        /// thread raises the event.
        /// </summary>
        private void ProgressWindow_ConversionFinished(object sender, bool error)
        {
            if (error)
            {
                if (pbConversion.IsVisible)
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (System.Action)(() => { pbConversion.Visibility = System.Windows.Visibility.Hidden; }));
            }
            else
            {
                if (!pbConversion.IsVisible)
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (System.Action)(() => { pbConversion.Visibility = System.Windows.Visibility.Visible; }));
            }
        }

        /// <summary>
        /// Wires a BackgroundWorker to BackgroundOpenAndSetUpProject and its completion and
        /// progress handlers. The argument given to RunWorkerAsync must be the chosen sequence name
        /// or null, because the work method casts e.Argument to string.
        /// </summary>
        private void InitializeBackGroundThread(BackgroundWorker worker)
        {
            worker.DoWork += new DoWorkEventHandler(BackgroundOpenAndSetUpProject);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(OnProgressChanged);
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Progress reports from the worker arrive here and change nothing in the window.
        /// </summary>
        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }
        /// <summary>
        /// After a background load, logs an exception or a user cancel. Otherwise it applies the
        /// same target-format filtering as OpenAndLoadProject and logs the opening-success text.
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            if (e.Error != null)
            {
                Fire_WriteLog(this, "Background thread stopped with an exception", true);
            }
            else
            {
                if (e.Cancelled)
                {
                    Fire_WriteLog(this, "Conversion aborted by user!", true);

                }
                else
                {

                    int oldTargetFormatProjectID = 0;

                    // The AVR-to-Pro Tools mapping and the loop below repeat the steps in
                    // OpenAndLoadProject, so a change to one should be made in both places.
                    if (this.oProject.Format.Contains("AVR"))
                        oldTargetFormatProjectID = FormatInfo.GetKnownFileFormatDescriptions().IndexOf(FormatInfo.FormatStringProTools7);
                    else
                        oldTargetFormatProjectID = FormatInfo.GetTargetProjectID(this.oProject);

                    for (int i = 0; i < cmbTargetFormats.Items.Count; i++)
                    {

                        ComboBoxItem item = (ComboBoxItem)cmbTargetFormats.Items[i];

                        if (!FormatInfo.CanConvert(oldTargetFormatProjectID, i))
                        {
                            if (item.IsEnabled)
                                item.IsEnabled = false;
                        }
                        else
                        {
                            if (!item.IsEnabled)
                                item.IsEnabled = true;
                        }

                    }
                    Fire_WriteLog(this, Properties.Resources.openingProjectSucces, true);

                }
            }
        }

        /// <summary>
        /// Runs the load steps of OpenAndLoadProject on the worker thread, without type detection
        /// or the sequence and layout dialogs. oProject must already hold a model of the right
        /// type.
        /// </summary>
        private void BackgroundOpenAndSetUpProject(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            string appChosen = (string)e.Argument;

            this.progressWindow.StartProgress();

            if (this.oProject.Load(this.sSetLocalPath, appChosen))
            {


                if (this.oProject.TimeBase == 2)
                {
                    MessageBox.Show(FormatInfo.TickBasedMessage);
                    return;
                }

                this.oProject.UpdateMissingAudioFiles();
                if (this.oProject.VideoTrackCount > 0)
                    this.oProject.UpdateMissingVideoFiles();
                this.oProject.MakeClipNamesUnique();

                if (this.oProject.ClipList.Count == 0 && this.oProject.VideoClipList.Count == 0)
                {
                    MessageBox.Show(Properties.Resources.noActiveTracksInProject);
                    return;
                }

                this.oProject.HandleOverlappingClips();
            }

            // Progress 100 with the success text is reported after a load that passed its checks,
            // and also after a Load that returned false.
            worker.ReportProgress(100, Properties.Resources.openingProjectSucces);

            this.progressWindow.StopProgress();
        }

        /// <summary>
        /// Lets the user pick the target audio folder. The dialog starts in the current folder text
        /// when that folder exists, and the convert button is re-evaluated after the pick.
        /// </summary>
        private void SelectInputFiles(object sender, RoutedEventArgs e)
        {
            string compareInitialDir = txtTargetAudioFolder.Text;
            Forms.FolderBrowserDialog targetAudioFolderBrowser = new Forms.FolderBrowserDialog();
            if (Directory.Exists(compareInitialDir))
                targetAudioFolderBrowser.SelectedPath = compareInitialDir;

            Forms.DialogResult result = targetAudioFolderBrowser.ShowDialog();
            if (result == Forms.DialogResult.OK)
            {
                txtTargetAudioFolder.Text = targetAudioFolderBrowser.SelectedPath;
                Fire_WriteLog(this, Properties.Resources.audioFileFolderSet + txtTargetAudioFolder.Text, false);
                SetConvertButton();
            }
        }

        /// <summary>
        /// Lets the user pick the target project location. The dialog starts in the folder named in
        /// txtProjectPath when it exists.
        /// </summary>
        private void SelectOutputFiles(object sender, RoutedEventArgs e)
        {
            string compareInitialDir = txtProjectPath.Text;

            Forms.FolderBrowserDialog targetProjectFolderBrowser = new Forms.FolderBrowserDialog();
            if (Directory.Exists(compareInitialDir))
                targetProjectFolderBrowser.SelectedPath = compareInitialDir;

            Forms.DialogResult result = targetProjectFolderBrowser.ShowDialog();
            if (result == Forms.DialogResult.OK)
            {
                txtTargetProjectLocation.Text = targetProjectFolderBrowser.SelectedPath;
                Fire_WriteLog(this, Properties.Resources.projectLocationSet + txtTargetProjectLocation.Text, false);
                SetConvertButton();
            }
        }

        /// <summary>
        /// Maps a target combo index to a new, empty target model of the matching type. Title,
        /// folder, sample rate, frame rate ID, bit rate and the 16, 24 and 32 bit flags are copied
        /// from the source. For example, index 1 gives a ProToolsv7 built from oProject's values.
        /// Any index without a case, including -1, returns null.
        /// </summary>
        private Project CreateNewPrject(int targetFormatIndex)
        {
            Project project = null;
            switch (targetFormatIndex)
            {
                case 0:
                    project = new Soundscapev6x(this.oProject.Title, this.oProject.Folder, this.oProject.SampleRate, this.oProject.FrameRateId, this.oProject.BitRate, this.oProject.Bit16, this.oProject.Bit24, this.oProject.Bit32);
                    break;
                case 1:
                    project = new ProToolsv7(this.oProject.Title, this.oProject.Folder, this.oProject.SampleRate, this.oProject.FrameRateId, this.oProject.BitRate, this.oProject.Bit16, this.oProject.Bit24, this.oProject.Bit32);
                    break;
                case 2:
                    project = new AppleXML(this.oProject.Title, this.oProject.Folder, this.oProject.SampleRate, this.oProject.FrameRateId, this.oProject.BitRate, this.oProject.Bit16, this.oProject.Bit24, this.oProject.Bit32);
                    break;
                case 3:
                    project = new SAMplitude(this.oProject.Title, this.oProject.Folder, this.oProject.SampleRate, this.oProject.FrameRateId, this.oProject.BitRate, this.oProject.Bit16, this.oProject.Bit24, this.oProject.Bit32);
                    break;
                case 4:
                    project = new Soundscape(this.oProject.Title, this.oProject.Folder, this.oProject.SampleRate, this.oProject.FrameRateId, this.oProject.BitRate, this.oProject.Bit16, this.oProject.Bit24, this.oProject.Bit32);
                    break;
                case 5:
                    project = new SteinbergXML(this.oProject.Title, this.oProject.Folder, this.oProject.SampleRate, this.oProject.FrameRateId, this.oProject.BitRate, this.oProject.Bit16, this.oProject.Bit24, this.oProject.Bit32);
                    break;
            }
            return project;
        }

        /// <summary>
        /// Runs on every target format change. It rebuilds NewConversion and newProject, sets up
        /// default settings and location the first time, prepares the conversion and fills the
        /// panel. A null target hides the save button and disables the settings buttons. Any
        /// exception is logged.
        /// </summary>
        private void cmbTargetFormatsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.NewConversion = new Conversion(this.oProject, this.oUserSettings);
                // progressWindow is created in OpenAndLoadProject. If this handler runs before any
                // open attempt, the exception here is caught and logged below.
                this.NewConversion.WriteLog += new WriteLogEventHandler(this.progressWindow.WriteLog);
                this.newProject = CreateNewPrject(cmbTargetFormats.SelectedIndex);
                // A null target means the index is -1 or has no case in CreateNewPrject. The
                // settings buttons stay disabled until a valid format is chosen.
                if (this.newProject == null)
                {
                    btnSaveSettings.Visibility = Visibility.Hidden;
                    btnAddShortCut.IsEnabled = false;
                    btnSaveSettings.IsEnabled = false;
                    btnLoadSettings.IsEnabled = false;
                    return;
                }
                else
                {
                    btnAddShortCut.IsEnabled = true;
                    btnSaveSettings.IsEnabled = true;
                    btnLoadSettings.IsEnabled = true;
                }

                // Only when no settings have been loaded yet. The default location is the folder
                // of the target path in path mode and of the source path otherwise. For example,
                // "C:\in\song.ses" gives "C:\in". A path without a separator makes Remove throw,
                // and that exception is caught below.
                if (this.oUserSettings == null)
                {
                    SetUserSettings();

                    if (this.noSupportedFormat)
                    {
                        var defaultPath = this.sSaveSettingsPath.Remove(this.sSaveSettingsPath.LastIndexOf(Path.DirectorySeparatorChar));
                        txtTargetProjectLocation.Text = defaultPath;
                    }
                    else
                    {
                        var defaultPath = this.sSetLocalPath.Remove(this.sSetLocalPath.LastIndexOf(Path.DirectorySeparatorChar));
                        txtTargetProjectLocation.Text = defaultPath;
                    }

                }

                //assign settings from the previous converstion
                this.NewConversion.UserSettings = this.oUserSettings;

                // Runs before FillAudioTargetFormats and AssignUserInput, which then read
                // newProject's lists, counts and times.
                this.NewConversion.PrepareConversion(this.newProject);

                if (!pnlConversionDetails.IsVisible)
                {
                    this.pnlConversionDetails.Visibility = System.Windows.Visibility.Visible;
                }

                // The audio format items must exist before AssignUserInput, whose helpers select
                // among them.
                FillAudioTargetFormats();
                AssignUserInput();
                btnSaveSettings.Visibility = System.Windows.Visibility.Visible;

            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Change of Format failed. Try Reloading the project!", true);
                Fire_WriteLog(this, ex.ToString(), true);
            }
        }

        /// <summary>
        /// Lists the target's supported audio formats, each tagged with its numeric ID, and then
        /// adds an "unchanged" entry tagged 10 as the last item. The selection handlers treat the
        /// last index as "unchanged". Matching SelectedValue against Tag only works once
        /// SelectedValuePath is "Tag", which AssignSuggestedAudioSettings sets.
        /// </summary>
        private void FillAudioTargetFormats()
        {
            cmbAudioTargetFormat.Items.Clear();
            foreach (int knownAudioFormatDescription in this.newProject.SupportedAudioFormats)
            {
                ComboBoxItem audioFormatItem = new ComboBoxItem();
                audioFormatItem.Content = FormatInfo.GetAudioFormatDescription(knownAudioFormatDescription);
                audioFormatItem.Tag = knownAudioFormatDescription;
                this.cmbAudioTargetFormat.Items.Add(audioFormatItem);

            }
            var unchangedItem = new ComboBoxItem();
            unchangedItem.Content = FormatInfo.AudioFormatUnchanged;
            unchangedItem.Tag = 10;
            cmbAudioTargetFormat.Items.Add(unchangedItem);
            cmbAudioTargetFormat.SelectedValue = 10;
        }

        /// <summary>
        /// Fills the conversion panel from both models. It covers the project name, marker and PQ
        /// options, time base binding, frame and sample rates, source and target bit depths, offset
        /// and start times, and audio file counts. Then AssignTargetAudioFormat and
        /// AssignSuggestedAudioSettings choose defaults, and the split option and convert button
        /// are set. Any exception is logged.
        /// </summary>
        private void AssignUserInput()
        {

            try
            {
                txtTargetProjectName.Text = this.oProject.Title;

                // These options can only be turned on when the source has at least one marker or
                // PQ entry.
                chkUseMarkers.IsEnabled = (this.oProject.MarkerCount > 0);
                chkUsePQData.IsEnabled = (this.oProject.PQCount > 0);

                // SelectedIndex binds two-way by default, so the combo index is the target's
                // TimeBase value, and a change in the combo is written back to newProject.
                Binding bTC = new Binding();
                bTC.Source = this.newProject;
                bTC.Path = new PropertyPath("TimeBase");
                cmbTargetTimeCodeBase.SetBinding(Selector.SelectedIndexProperty, bTC);

                cmbTargetFrameRate.ItemsSource = this.newProject.SupportedFrameRates;
                // The source sample rate list comes from oProject and the target list from
                // newProject. Each combo shows only what its own model supports.
                cmbAudioSourceSampleRate.ItemsSource = this.oProject.SupportedSampleRates;
                cmbAudioSourceBitRate.Items.Clear();
                // Each bit depth becomes an item tagged with its number. For example, 24 is shown
                // as "24 Bit" with Tag 24, and 33 is shown with the FortyEightBit text.
                foreach (int bitRateSupported in this.oProject.SupportedBitRates)
                {
                    ComboBoxItem bitRateSourceItem = new ComboBoxItem();
                    if (bitRateSupported == 33)
                        bitRateSourceItem.Content = FormatInfo.FortyEightBit;
                    else
                        bitRateSourceItem.Content = bitRateSupported + " Bit";
                    bitRateSourceItem.Tag = bitRateSupported;
                    this.cmbAudioSourceBitRate.Items.Add(bitRateSourceItem);
                }

                // The "unchanged" entry, tagged 10, is added last so the last index always means
                // "unchanged".
                var audioBitRateItem = new ComboBoxItem();
                audioBitRateItem.Content = FormatInfo.Unchanged;
                audioBitRateItem.Tag = 10;
                this.cmbAudioSourceBitRate.Items.Add(audioBitRateItem);

                cmbAudioSourceSampleRate.SelectedItem = (int)this.oProject.SampleRateOriginal;

                // Sets the source bit depth and format selections from the actual audio files. It
                // also writes BitRate and SampleRateOriginal on oProject.
                FillInputAudioStatistics();

                cmbAudioTargetBitRate.Items.Clear();
                foreach (int availableBitRate in this.newProject.SupportedBitRates)
                {
                    ComboBoxItem bitRateItem = new ComboBoxItem();
                    if (availableBitRate == 33)
                        bitRateItem.Content = FormatInfo.FortyEightBit;
                    else
                        bitRateItem.Content = availableBitRate + " Bit";
                    bitRateItem.Tag = availableBitRate;
                    this.cmbAudioTargetBitRate.Items.Add(bitRateItem);
                }

                audioBitRateItem = new ComboBoxItem();
                audioBitRateItem.Content = FormatInfo.Unchanged;
                audioBitRateItem.Tag = 10;
                this.cmbAudioTargetBitRate.Items.Add(audioBitRateItem);

                cmbAudioTargetSampleRate.ItemsSource = this.newProject.SupportedSampleRates;

                // FrameRateId is used directly as the index into SupportedFrameRates.
                cmbTargetFrameRate.SelectedIndex = this.newProject.FrameRateId;

                FillProjectOffsetTime();

                FillProject1stEventTime();

                FillTargetAudioFilesStatus();

                // Both helpers set the target bit depth and format. AssignSuggestedAudioSettings
                // runs second, so its selections are the ones left in place.
                AssignTargetAudioFormat();

                AssignSuggestedAudioSettings();



                cmbAudioTargetSampleRate.SelectedItem = (int)this.newProject.SampleRate;

                // A SplitOut target forces the split option, checked when the source has stereo
                // files, and locks it. Otherwise the saved SplitAudioFiles value is used and the
                // user may change it. This block runs after AssignSuggestedAudioSettings, so its
                // result is what stays.
                if (this.newProject.SplitOut)
                {
                    if (this.oProject.AudioFilesInStereo > 0)
                        chkEnableAudioSplit.IsChecked = true;
                    else
                        chkEnableAudioSplit.IsChecked = false;
                    chkEnableAudioSplit.IsEnabled = false;
                }
                else
                {
                    if (this.oUserSettings.SplitAudioFiles)
                    {
                        chkEnableAudioSplit.IsChecked = true;
                    }
                    else
                    {
                        chkEnableAudioSplit.IsChecked = false;
                    }
                    chkEnableAudioSplit.IsEnabled = true;
                }

                // For a ProToolsv7 source, the clip gain translation option is switched off and
                // hidden.
                if (this.oProject.GetType() == typeof(ProToolsv7))
                {
                    chkTranslateClipGain.IsEnabled = false;
                    chkTranslateClipGain.IsChecked = false;
                    chkTranslateClipGain.Visibility = System.Windows.Visibility.Hidden;
                }

                SetConvertButton();

            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Exception in AssignUserInput()", true);
                Fire_WriteLog(this, ex.Message, true);
            }


        }

        /// <summary>
        /// Picks a default target bit depth and audio format from how many bit depths the source
        /// uses and from the target type. For example, a source with Bit16 and Bit24 counts 2 and
        /// takes the mixed branch, which picks 24 when the target supports 32 or 24 bit and 16
        /// otherwise. A Soundscape target always gets format TFFV with that combo locked.
        /// </summary>
        private void AssignTargetAudioFormat()
        {
            // Bit4 is always 32 bit
            // Bit3 is always 24 
            // Bit2 is always 16 
            // Bit1 is always  8
            byte bittedness = 0;
            if (this.oProject.Bit8)
                bittedness++;
            if (this.oProject.Bit16)
                bittedness++;
            if (this.oProject.Bit24)
                bittedness++;
            if (this.oProject.Bit32)
                bittedness++;


            // The target's bit flags are worked out before the branches below read them.
            this.newProject.DetermineAudioBitRates();
            if (this.newProject.GetType() == typeof(Soundscape))
            {
                cmbAudioTargetBitRate.IsEnabled = true;
                cmbAudioTargetFormat.SelectedValue = (int)FileTypes.TFFV;
                cmbAudioTargetFormat.IsEnabled = false;
                if (bittedness >= 2)
                {
                    //compare to table rows sigle file and single file mixed input
                    //in this case select 24bit for output
                    if (this.newProject.Bit32 || this.newProject.Bit24)
                    {
                        cmbAudioTargetBitRate.SelectedItem = 24;
                    }
                    else if (this.newProject.Bit16 || this.newProject.Bit8)
                    {
                        cmbAudioTargetBitRate.SelectedItem = 16;
                    }
                }
                else
                {
                    //compare to table row single file
                    cmbAudioTargetBitRate.SelectedItem = this.newProject.BitRate;
                }
            }
            else
            {
                // Any target other than Soundscape unlocks the format combo that a Soundscape
                // target locked.
                if (!cmbAudioTargetFormat.IsEnabled)
                    cmbAudioTargetFormat.IsEnabled = true;

                if (this.newProject.GetType() == typeof(ProToolsv7))
                {
                    if (bittedness >= 2)
                    {
                        //compare to table rows sigle file and single file mixed input
                        //in this case select 24bit for output
                        if (this.newProject.Bit32 || this.newProject.Bit24)
                        {
                            cmbAudioTargetBitRate.SelectedItem = 24;
                        }
                        else if (this.newProject.Bit16 || this.newProject.Bit8)
                        {
                            cmbAudioTargetBitRate.SelectedItem = 16;
                        }

                    }
                    else
                    {
                        //compare to table row single file
                        cmbAudioTargetBitRate.SelectedItem = this.newProject.BitRate;
                        // Only for a single source bit depth does the Pro Tools branch also set
                        // the format value, here 2. The mixed case leaves the format as it was.
                        cmbAudioTargetFormat.SelectedValue = 2;
                    }
                }
                else if (this.newProject.GetType() == typeof(AppleXML))
                {
                    if (bittedness >= 2)
                    {
                        //compare to table rows sigle file and single file mixed input
                        //in this case select 24bit for output
                        if (this.newProject.Bit32 || this.newProject.Bit24)
                        {
                            cmbAudioTargetBitRate.SelectedItem = 24;
                        }
                        else if (this.newProject.Bit16 || this.newProject.Bit8)
                        {
                            cmbAudioTargetBitRate.SelectedItem = 16;
                        }

                    }
                    else
                    {
                        //compare to table row single file
                        cmbAudioTargetBitRate.SelectedItem = this.newProject.BitRate;
                        // The AppleXML branch sets format value 1 for a single source depth, and
                        // every other target type below sets it too.
                        cmbAudioTargetFormat.SelectedValue = 1;
                    }
                }
                else
                {
                    cmbAudioTargetBitRate.SelectedItem = this.newProject.BitRate;
                    cmbAudioTargetFormat.SelectedValue = 1;
                }
            }
        }

        /// <summary>
        /// Walks the source audio files and uses only those with StatusId above 0 or equal to -6, a
        /// non-zero sample and bit rate, and TypeId above 0. A bit rate or type that differs from
        /// the previous list entry marks the set as mixed. Then the source combos select Tag 10 for
        /// mixed, or else the last usable value. For example, bit rates 16 then 24 give
        /// mixedBitRate and select the "unchanged" entry.
        /// </summary>
        private void FillInputAudioStatistics()
        {
            int sampleRate = 0;
            int bitRate = 0;
            string statusMsg = string.Empty;
            bool mixedBitRate = false;
            bool mixedFormat = false;

            int previousAudioFormat = -1;
            int previousBitRate = -1;


            try
            {
                for (int i = 0; i < this.oProject.AudioFileList.Count; i++)
                {
                    AudioFile file = this.oProject.AudioFileList[i];

                    // For the first file, previous equals current, so the first file never marks a
                    // mix. Later files compare with the entry before them, whether or not that
                    // entry passed the filter.
                    if (i > 0)
                    {
                        previousAudioFormat = this.oProject.AudioFileList[i - 1].TypeId;
                        previousBitRate = this.oProject.AudioFileList[i - 1].BitRate;
                    }
                    else
                    {
                        previousAudioFormat = file.TypeId;
                        previousBitRate = file.BitRate;
                    }


                    if (file.StatusId > 0 || file.StatusId == -6)
                    {
                        sampleRate = (int)file.SampleRate;
                        bitRate = file.BitRate;


                        if (sampleRate != 0 && bitRate != 0 && file.TypeId > 0)
                        {
                            // The last usable file decides oProject's bit rate and original sample
                            // rate.
                            this.oProject.BitRate = bitRate;
                            this.oProject.SampleRateOriginal = sampleRate;

                            if (this.oProject.BitRate != 0 && this.oProject.BitRate != bitRate)
                                mixedBitRate = true;

                            if (previousBitRate != file.BitRate)
                                mixedBitRate = true;



                            if (previousAudioFormat != file.TypeId)
                            {
                                mixedFormat = true;
                            }
                        }

                        previousAudioFormat = file.TypeId;

                    }


                }

                // With Tag as the value path, the selections below match items by their numeric
                // tag.
                cmbAudioSourceBitRate.SelectedValuePath = "Tag";
                cmbAudioSourceFormat.SelectedValuePath = "Tag";

                if (mixedBitRate) cmbAudioSourceBitRate.SelectedValue = 10;
                else cmbAudioSourceBitRate.SelectedValue = bitRate;

                // With no usable files, bitRate stays 0 and previousAudioFormat is -1 or an
                // unchecked type, so a selection may match no item.
                if (mixedFormat) cmbAudioSourceFormat.SelectedValue = 10;
                else cmbAudioSourceFormat.SelectedValue = previousAudioFormat;
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Audio status could not be updated", true);
                Fire_WriteLog(this, ex.ToString(), true);
            }

        }

        /// <summary>
        /// First selects the last ("unchanged") entry in both target combos and sets the split
        /// option from the target's SplitOut. Then it scans the target audio files. A bit rate
        /// other than -1 that the target doesn't support, or a type it doesn't support, makes the
        /// matching combo drop "unchanged". Exceptions, including an index out of range on a list
        /// with only the "unchanged" item, are logged.
        /// </summary>
        private void AssignSuggestedAudioSettings()
        {
            bool existComboBoxBitRateItems = false;
            bool existComboBoxFormatItems = false;
            string allBitRates = string.Empty;

            try
            {
                cmbAudioTargetBitRate.SelectedValuePath = "Tag";
                cmbAudioTargetFormat.SelectedValuePath = "Tag";

                // The default target is "unchanged" for both bit depth and format. The
                // SelectionChanged handlers then clear ConvertAudioFiles only when both combos sit
                // on their last item.
                cmbAudioTargetBitRate.SelectedIndex = cmbAudioTargetBitRate.Items.Count - 1;
                cmbAudioTargetFormat.SelectedIndex = cmbAudioTargetFormat.Items.Count - 1;


                // With SplitOut and stereo files, only the four listed target types force and lock
                // the option. Other types keep their current state. Without stereo files the
                // option is cleared and left editable.
                if (this.newProject.SplitOut)
                {
                    if (this.newProject.AudioFilesInStereo > 0)
                    {
                        if (this.newProject.GetType() == typeof(ProToolsv7) ||
                            this.newProject.GetType() == typeof(ProToolsv5) ||
                            this.newProject.GetType() == typeof(Soundscape) ||
                            this.newProject.GetType() == typeof(Soundscapev6x))
                        {
                            chkEnableAudioSplit.IsChecked = true;
                            chkEnableAudioSplit.IsEnabled = false;
                        }

                    }
                    else
                    {
                        chkEnableAudioSplit.IsChecked = false;
                        chkEnableAudioSplit.IsEnabled = true;
                    }
                }
                else
                {
                    chkEnableAudioSplit.IsEnabled = true;
                    // A target without SplitOut follows the saved SplitAudioFiles value.
                    if (this.oUserSettings.SplitAudioFiles)
                        chkEnableAudioSplit.IsChecked = true;
                    else
                        chkEnableAudioSplit.IsChecked = false;
                }

                for (int i = 0; i < this.newProject.AudioFileList.Count; i++)
                {
                    AudioFile file = this.newProject.AudioFileList[i];


                    // A bit rate of -1 is left out of the check, so such files never force a
                    // conversion of bit depth.
                    if (!this.newProject.SupportedBitRates.Contains(file.BitRate))
                    {
                        if (file.BitRate != -1)
                            existComboBoxBitRateItems = true;
                    }


                    if (!this.newProject.SupportedAudioFormats.Contains(file.TypeId))
                    {
                        existComboBoxFormatItems = true;
                    }


                }



                // Disabling the last entry removes "unchanged" as an option. In each list the item
                // before it, the last real bit depth or target format, is selected in its place.
                if (existComboBoxBitRateItems)
                {
                    ((ComboBoxItem)cmbAudioTargetBitRate.Items[cmbAudioTargetBitRate.Items.Count - 1]).IsEnabled = false;
                    ((ComboBoxItem)cmbAudioTargetBitRate.Items[cmbAudioTargetBitRate.Items.Count - 1]).IsSelected = false;
                    ((ComboBoxItem)cmbAudioTargetBitRate.Items[cmbAudioTargetBitRate.Items.Count - 2]).IsSelected = true;
                }
                // With only the "unchanged" item in the format list, Count - 2 is -1. The
                // exception that follows is caught below and the format stays "unchanged".
                if (existComboBoxFormatItems)
                {
                    ((ComboBoxItem)cmbAudioTargetFormat.Items[cmbAudioTargetFormat.Items.Count - 1]).IsEnabled = false;
                    ((ComboBoxItem)cmbAudioTargetFormat.Items[cmbAudioTargetFormat.Items.Count - 1]).IsSelected = false;
                    ((ComboBoxItem)cmbAudioTargetFormat.Items[cmbAudioTargetFormat.Items.Count - 2]).IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Suggested Audio settings could not be assigned", true);
                Fire_WriteLog(this, ex.ToString(), true);
            }
        }



        /// <summary>
        /// Shows the target's audio file, error and remapped counts. Any error count above zero
        /// shows the error marker and red text, and zero shows the black "none found" text.
        /// </summary>
        private void FillTargetAudioFilesStatus()
        {
            lblTargetNrOfAudioFiles.Content = this.newProject.AudioFileCount;
            lblTargetAudioFileNrOfErrors.Content = this.newProject.AudioFilesInError;
            if (this.newProject.AudioFilesInError > 0)
            {
                lblAudioFileError.Visibility = System.Windows.Visibility.Visible;
                lblAudioFilesErrors.Content = Properties.Resources.reportFilesFound;
                lblAudioFilesErrors.Foreground = System.Windows.Media.Brushes.Red;
            }
            else
            {
                lblAudioFileError.Visibility = System.Windows.Visibility.Hidden;
                lblAudioFilesErrors.Content = Properties.Resources.reportNofilesfound;
                lblAudioFilesErrors.Foreground = System.Windows.Media.Brushes.Black;
            }
            lblTargetAudioFilesNrOfRemapped.Content = this.newProject.AudioFilesRemapped;
        }

        /// <summary>
        /// Splits the target offset "hours:minutes:seconds,milliseconds" into four boxes. For
        /// example, "01:00:00,000" gives "01", "00", "00" and "000". A string with fewer than two
        /// colons or without a comma in the seconds makes an index access throw.
        /// </summary>
        private void FillProjectOffsetTime()
        {
            string offsetString = this.newProject.ProjectOffsetTime;
            string[] timespan = offsetString.Split(':');
            txtTargetOffsetHours.Text = timespan[0];
            txtTargetOffsetMins.Text = timespan[1];
            string[] secs = timespan[2].Split(',');
            txtTargetOffsetSecs.Text = secs[0];
            txtTargetOffsetMSecs.Text = secs[1];
        }

        /// <summary>
        /// Same split as FillProjectOffsetTime, applied to the target's project start time.
        /// </summary>
        private void FillProject1stEventTime()
        {
            string startEventString = this.newProject.ProjectStartTime;
            string[] timespan = startEventString.Split(':');
            txtTarget1stEventHours.Text = timespan[0];
            txtTarget1stEventMins.Text = timespan[1];
            string[] secs = timespan[2].Split(',');
            txtTarget1stEventSecs.Text = secs[0];
            txtTarget1stEventMSecs.Text = secs[1];
        }

        /// <summary>
        /// Enables conversion only when a target format is selected, a target model exists, and no
        /// target audio file has a negative status other than -6. The project location must also
        /// exist, the name must not be empty, and the audio folder must exist whenever its box is
        /// editable. Each check runs even after an earlier one fails, so every bad field turns dark
        /// red and logs its warning.
        /// </summary>
        private void SetConvertButton()
        {
            bool enabled = true;

            try
            {
                if (cmbTargetFormats.SelectedIndex == -1)
                    enabled = false;

                if (this.newProject != null)
                {
                    foreach (AudioFile fileRecord in this.newProject.AudioFileList)
                    {
                        // The first failing file is enough, so the loop stops there.
                        if (fileRecord.StatusId < 0 && fileRecord.StatusId != -6)
                        {
                            enabled = false;
                            break;
                        }
                    }



                    if (!Directory.Exists(txtTargetProjectLocation.Text))
                    {
                        // An empty location gets no log line but is still marked and blocks
                        // conversion.
                        if (txtTargetProjectLocation.Text != string.Empty)
                        {
                            Fire_WriteLog(this, Properties.Resources.warningFolder1 + txtTargetProjectLocation.Text + Properties.Resources.warningFolder2, false);
                        }
                        txtTargetProjectLocation.Background = System.Windows.Media.Brushes.DarkRed;
                        enabled = false;
                    }
                    else
                    {
                        txtTargetProjectLocation.Background = System.Windows.Media.Brushes.White;
                    }

                    // The name warning is logged on every call while the name stays empty.
                    if (txtTargetProjectName.Text == string.Empty)
                    {
                        Fire_WriteLog(this, Properties.Resources.warningName, false);
                        txtTargetProjectName.Background = System.Windows.Media.Brushes.DarkRed;
                        enabled = false;
                    }
                    else
                    {
                        txtTargetProjectName.Background = System.Windows.Media.Brushes.White;
                    }

                    // A disabled audio folder box, as with the standard or source folder options,
                    // is never checked and is shown white.
                    if (txtTargetAudioFolder.IsEnabled && !Directory.Exists(txtTargetAudioFolder.Text))
                    {
                        if (txtTargetAudioFolder.Text != string.Empty)
                        {
                            Fire_WriteLog(this, Properties.Resources.warningFolder1 + txtTargetAudioFolder.Text + Properties.Resources.warningFolder2, false);
                        }
                        txtTargetAudioFolder.Background = System.Windows.Media.Brushes.DarkRed;
                        enabled = false;
                    }
                    else
                    {
                        txtTargetAudioFolder.Background = System.Windows.Media.Brushes.White;
                    }
                }
                else
                {
                    enabled = false;
                }

                if (enabled)
                    btnConvert.IsEnabled = true;
                else
                    btnConvert.IsEnabled = false;

            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Exception in setConvertButton()", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Locks the audio folder box, saves the manual folder text and derives the standard
        /// folder. For example, location "D:\out", name "Mix" and the project-folder option on give
        /// "D:\out\Mix" plus the audiofilesFolder name. With an empty location the text is left as
        /// it was.
        /// </summary>
        private void chkUseStandardFolder_Checked(object sender, RoutedEventArgs e)
        {
            txtTargetAudioFolder.IsEnabled = false;
            btnAudioTargetFolder.IsEnabled = false;
            this.lastTargetAudioFolder = txtTargetAudioFolder.Text;
            if (txtTargetProjectLocation.Text != string.Empty)
            {
                if (chkCreateProjectFolder.IsChecked == true)
                {
                    txtTargetAudioFolder.Text = Path.Combine(txtTargetProjectLocation.Text, txtTargetProjectName.Text, Properties.Resources.audiofilesFolder);
                }
                else
                {
                    txtTargetAudioFolder.Text = Path.Combine(txtTargetProjectLocation.Text, Properties.Resources.audiofilesFolder);
                }
            }
        }

        /// <summary>
        /// Restores the saved manual folder. If none was saved, the current text is kept and also
        /// remembered.
        /// </summary>
        private void chkUseStandardFolder_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.lastTargetAudioFolder == null || this.lastTargetAudioFolder == string.Empty)
            {
                this.lastTargetAudioFolder = txtTargetAudioFolder.Text;
            }
            txtTargetAudioFolder.Text = this.lastTargetAudioFolder;
            txtTargetAudioFolder.IsEnabled = true;
            btnAudioTargetFolder.IsEnabled = true;
        }

        /// <summary>
        /// Source folders exclude the other two placement options. The audio folder is emptied and
        /// locked, and the standard-folder option is disabled because it has no meaning here.
        /// </summary>
        private void chkUseSourceFolder_Checked(object sender, RoutedEventArgs e)
        {
            chkNewFilesToNewFolder.IsChecked = false;
            chkAllFilesToFolder.IsChecked = false;
            if (chkUseStandardFolder.IsEnabled)
            {
                chkUseStandardFolder.IsEnabled = false;
            }
            txtTargetAudioFolder.IsEnabled = false;
            txtTargetAudioFolder.Text = "";
            btnAudioTargetFolder.IsEnabled = false;
        }

        /// <summary>
        /// Checking this option unchecks the other two, making the three options behave like radio
        /// buttons.
        /// </summary>
        private void chkAllFilesToFolder_Checked(object sender, RoutedEventArgs e)
        {
            chkNewFilesToNewFolder.IsChecked = false;
            chkUseSourceFolder.IsChecked = false;
            EnableTargetAudioFolder();
        }

        private void chkNewFilesToNewFolder_Checked(object sender, RoutedEventArgs e)
        {
            chkAllFilesToFolder.IsChecked = false;
            chkUseSourceFolder.IsChecked = false;
            EnableTargetAudioFolder();
        }

        /// <summary>
        /// Turns the standard-folder option back on. The folder box is editable only while that
        /// option is off, and when it is on, the standard path is derived again from the location,
        /// the name and the project-folder option.
        /// </summary>
        private void EnableTargetAudioFolder()
        {
            if (!chkUseStandardFolder.IsEnabled)
            {
                chkUseStandardFolder.IsEnabled = true;
            }

            if (chkUseStandardFolder.IsChecked == true)
            {
                txtTargetAudioFolder.IsEnabled = false;
                btnAudioTargetFolder.IsEnabled = false;
            }
            else
            {
                txtTargetAudioFolder.IsEnabled = true;
                btnAudioTargetFolder.IsEnabled = true;
            }

            if (chkUseStandardFolder.IsChecked == true)
            {
                if (chkCreateProjectFolder.IsChecked == true)
                {
                    txtTargetAudioFolder.Text = Path.Combine(txtTargetProjectLocation.Text, txtTargetProjectName.Text, Properties.Resources.audiofilesFolder);
                }
                else
                {
                    txtTargetAudioFolder.Text = Path.Combine(txtTargetProjectLocation.Text, Properties.Resources.audiofilesFolder);
                }
            }
        }

        /// <summary>
        /// If unchecking leaves none of the three placement options checked, this one is checked
        /// again, so one option is always on. When another option is checked, that handler has
        /// already set it, so no re-check happens.
        /// </summary>
        private void chkAllFilesToFolder_Unchecked(object sender, RoutedEventArgs e)
        {
            if (chkNewFilesToNewFolder.IsChecked == false && chkUseSourceFolder.IsChecked == false)
            {
                chkAllFilesToFolder.IsChecked = true;
            }
        }

        private void chkNewFilesToNewFolder_Unchecked(object sender, RoutedEventArgs e)
        {
            if (chkAllFilesToFolder.IsChecked == false && chkUseSourceFolder.IsChecked == false)
            {
                chkNewFilesToNewFolder.IsChecked = true;
            }
        }

        /// <summary>
        /// After leaving source folders, the audio folder becomes the location plus the
        /// audiofilesFolder name under the standard option, or else the location itself.
        /// </summary>
        private void chkUseSourceFolder_Unchecked(object sender, RoutedEventArgs e)
        {
            if (chkNewFilesToNewFolder.IsChecked == false && chkAllFilesToFolder.IsChecked == false)
            {
                chkUseSourceFolder.IsChecked = true;
            }

            if (chkUseStandardFolder.IsChecked == true)
                txtTargetAudioFolder.Text = txtTargetProjectLocation.Text + Path.DirectorySeparatorChar + Properties.Resources.audiofilesFolder;
            else
                txtTargetAudioFolder.Text = txtTargetProjectLocation.Text;
        }

        /// <summary>
        /// Builds a filter from each known format description "Name (ext)". For example, "X
        /// (*.abc)" adds "X (*.abc)|*.abc|". The all-files filter comes last and is
        /// preselected through FilterIndex i + 1.
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            Forms.OpenFileDialog openFileDialog = new Forms.OpenFileDialog();
            // Starts in the folder where a project was last opened, when settings hold one.
            if (this.oUserSettings != null && this.oUserSettings.OpenProjectFolder != String.Empty)
                openFileDialog.InitialDirectory = this.oUserSettings.OpenProjectFolder;

            int i = 0;
            string filter = String.Empty;
            foreach (String knownFormat in FormatInfo.GetConversionTargetFormatsInList())
            {
                // Each description must contain "(", or ext[1] does not exist and the loop throws.
                string[] ext = knownFormat.Split('(');
                i++;
                filter += knownFormat + "|" + ext[1].Remove(ext[1].Length - 1) + "|";
            }

            filter += "All files (*.*)|*.*";
            openFileDialog.Filter = filter;
            // FilterIndex counts from one. With three formats, i is 3 and index 4 is the all-files
            // entry.
            openFileDialog.FilterIndex = i + 1;

            Forms.DialogResult ret = openFileDialog.ShowDialog();
            if (ret == Forms.DialogResult.OK)
            {
                if (this.oUserSettings != null)
                    this.oUserSettings.OpenProjectFolder = Path.GetDirectoryName(openFileDialog.FileName);
                UpdateSourceprojectFilename(openFileDialog.FileName);
            }

        }

        private void mnuitemAbout_Click(object sender, RoutedEventArgs e)
        {
            WPFAboutBox1 aboutBox = new WPFAboutBox1(this);
            aboutBox.Show();
        }

        private void mnuitemExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }




        /// <summary>
        /// Replaces oUserSettings with the default settings file from the application folder, or
        /// with defaults when the file is absent. A saved target format is reselected only if
        /// CanConvert allows it from the current source. In path mode without a file, it sets no
        /// project folder and source folders for audio. It always rebinds panelConversion to the
        /// new object.
        /// </summary>
        private void SetUserSettings()
        {

            this.oUserSettings = new UserSettings();

            string path = Path.Combine(this.strAppPath, Properties.Resources.braviBexSettings);

            if (File.Exists(path))
            {
                StreamReader reader = null;
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));

                    reader = new StreamReader(path);
                    // A deserialized object is in place before the selection changes below.
                    // cmbTargetFormatsSelectionChanged therefore sees non-null settings and does
                    // not call this method again.
                    this.oUserSettings = (UserSettings)serializer.Deserialize(reader);

                    if (this.oUserSettings.TargetFormatIndex != -1 &&
                        cmbTargetFormats.SelectedIndex != this.oUserSettings.TargetFormatIndex)
                    {
                        if (FormatInfo.CanConvert(FormatInfo.GetTargetProjectID(this.oProject), this.oUserSettings.TargetFormatIndex))
                            cmbTargetFormats.SelectedIndex = this.oUserSettings.TargetFormatIndex;
                        else
                            cmbTargetFormats.SelectedIndex = -1;
                    }

                    // With source folders in use, there is no separate audio folder, so its text
                    // is cleared.
                    if (this.oUserSettings.UseSourceFoldersForAudioFiles)
                    {
                        txtTargetAudioFolder.Text = string.Empty;
                    }


                    Fire_WriteLog(this, Properties.Resources.usersettingsLoaded1 + path + Properties.Resources.usersettingsLoaded2, false);

                }
                catch (Exception ex)
                {
                    // If reading fails, oUserSettings keeps the fresh default object created above
                    // and the error is logged.
                    Fire_WriteLog(this, Properties.Resources.usersettingsLoadError + path, true);

                    Fire_WriteLog(this, ex.Message, true);


                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }

            }
            else
            {
                if (this.noSupportedFormat)
                {
                    this.oUserSettings.CreateProjectFolder = false;
                    this.oUserSettings.UseSourceFoldersForAudioFiles = true;
                }
            }

            // Runs on every path, so the panel always shows the object this method just created or
            // read.
            panelConversion.DataContext = this.oUserSettings;

        }

        /// <summary>
        /// Loads a chosen settings file in place of the current settings. Unlike the default
        /// loader, it selects the saved target format without checking CanConvert. A missing file
        /// leaves a default object.
        /// </summary>
        private void SetUserSettings(string filePath)
        {

            this.oUserSettings = new UserSettings();

            if (File.Exists(filePath))
            {
                StreamReader reader = null;
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
                    reader = new StreamReader(filePath);
                    this.oUserSettings = (UserSettings)serializer.Deserialize(reader);
                    if (this.oUserSettings.TargetFormatIndex != -1)
                    {
                        if (cmbTargetFormats.SelectedIndex != this.oUserSettings.TargetFormatIndex)
                            cmbTargetFormats.SelectedIndex = this.oUserSettings.TargetFormatIndex;
                    }



                    Fire_WriteLog(this, Properties.Resources.usersettingsLoaded1 + filePath + Properties.Resources.usersettingsLoaded2, false);

                }
                catch (Exception ex)
                {
                    Fire_WriteLog(this, Properties.Resources.usersettingsLoadError + filePath, true);

                    Fire_WriteLog(this, ex.ToString(), true);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }

            }

            // Callers must hand the new object to NewConversion themselves, as
            // LoadUserSettings_Click does.
            panelConversion.DataContext = this.oUserSettings;

        }

        /// <summary>
        /// Copies the current control values into the settings and overwrites the default settings
        /// file in the application folder. Failures are logged and not rethrown.
        /// </summary>
        private void SaveUserSettings()
        {
            StreamWriter writer = null;
            HandleChangedSettings();
            string path = Path.Combine(this.strAppPath, Properties.Resources.braviBexSettings);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));

                // false means the file is overwritten, not appended to.
                writer = new StreamWriter(path, false);

                serializer.Serialize(writer, this.oUserSettings);
                this.Fire_WriteLog(this, path + Properties.Resources.usersettingsSaved, false);
            }
            catch (Exception ex)
            {
                this.Fire_WriteLog(this, "Default settings could not be saved", true);

                this.Fire_WriteLog(this, ex.ToString(), true);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Same as the default save but writes to the given path. It returns true only after
        /// serialising without an exception, which AddShortcut_Click needs before listing a new
        /// shortcut.
        /// </summary>
        private bool SaveUserSettings(string path)
        {
            StreamWriter writer = null;
            HandleChangedSettings();
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));

                writer = new StreamWriter(path, false);

                serializer.Serialize(writer, this.oUserSettings);
                this.Fire_WriteLog(this, path + Properties.Resources.usersettingsSaved, false);

                return true;

            }
            catch (Exception ex)
            {
                this.Fire_WriteLog(this, Properties.Resources.usersettingsSavedError1 + path + Properties.Resources.usersettingsSavedError2, true);

                this.Fire_WriteLog(this, ex.ToString(), true);

                return false;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }




        }

        /// <summary>
        /// The audio target combo boxes are saved by their Tag values, which the conversion reads.
        /// </summary>
        private void HandleChangedSettings()
        {
            if (this.oUserSettings != null)
            {
                this.oUserSettings.TargetAudioBitRate = Convert.ToInt32(cmbAudioTargetBitRate.SelectedValue);
                this.oUserSettings.TargetAudioFormat = Convert.ToInt32(cmbAudioTargetFormat.SelectedValue);
                // A stored -1 means no target format. Both settings loaders skip reselection for
                // -1.
                this.oUserSettings.TargetFormatIndex = cmbTargetFormats.SelectedIndex;
                this.oUserSettings.CreateProjectFolder = (bool)chkCreateProjectFolder.IsChecked;
                this.oUserSettings.ProjectName = txtTargetProjectName.Text;
                this.oUserSettings.ProjectFolder = txtTargetProjectLocation.Text;
                this.oUserSettings.ProjectComments = txtTargetProjectComments.Text;
                this.oUserSettings.NewFolderForAudioFiles = txtTargetAudioFolder.Text;
            }
        }

        /// <summary>
        /// Starts a conversion. It flags audio conversion when a chosen target bit depth or format
        /// differs from the source, saves the settings as defaults, and gives the conversion its
        /// title and settings. It passes the audio targets to the progress window when converting
        /// audio, then starts the conversion into the output folder.
        /// </summary>
        private void SetChange(object sender, RoutedEventArgs e)
        {


            // Tag 10 is the "unchanged" entry, so only a real choice that differs from the source
            // selection turns on audio conversion. For example, source 16 and target 24 differ and
            // set the flag. ConvertAudioFiles is never cleared here, so a value set by the
            // SelectionChanged handlers stays.
            if ((int)cmbAudioTargetBitRate.SelectedValue != 10)
            {
                if (!object.Equals(cmbAudioSourceBitRate.SelectedValue, cmbAudioTargetBitRate.SelectedValue))
                {
                    oUserSettings.ConvertAudioFiles = true;
                    progressWindow.ConvertAudio = true;
                }
            }

            if ((int)cmbAudioTargetFormat.SelectedValue != 10)
            {
                if (!object.Equals(cmbAudioSourceFormat.SelectedValue, cmbAudioTargetFormat.SelectedValue))
                {
                    oUserSettings.ConvertAudioFiles = true;
                }
            }


            // Saving first runs HandleChangedSettings, so the settings hold the current name,
            // folders and audio targets before they are read below.
            SaveUserSettings();

            this.newProject.Title = this.oUserSettings.ProjectName;

            this.NewConversion.UserSettings = this.oUserSettings;

            progressWindow.NewConversion = this.NewConversion;


            if (NewConversion.UserSettings.ConvertAudioFiles == true)
            {
                progressWindow.ConvertAudio = true;
                progressWindow.TargetAudioType = (int)cmbAudioTargetFormat.SelectedValue;
                progressWindow.TargetBitRate = (int)cmbAudioTargetBitRate.SelectedValue;
                NewConversion.UserSettings.NewFolderForAudioFiles = txtTargetAudioFolder.Text;
            }

            // For example, location "D:\out" and name "Mix" with the project-folder option on give
            // "D:\out\Mix\", and without it "D:\out\".
            string path = txtTargetProjectLocation.Text + Path.DirectorySeparatorChar;
            if ((bool)chkCreateProjectFolder.IsChecked)
                path = path + txtTargetProjectName.Text + Path.DirectorySeparatorChar;

            progressWindow.StartConvert(path);


        }

        /// <summary>
        /// Restores the offset boxes from the target model and drops any edits.
        /// </summary>
        private void btnResetTargetOffset_Click(object sender, RoutedEventArgs e)
        {
            FillProjectOffsetTime();
        }

        private void btnResetTarget1stEvent_Click(object sender, RoutedEventArgs e)
        {
            FillProject1stEventTime();
        }

        /// <summary>
        /// Any bit depth other than the last ("unchanged") entry turns on audio conversion.
        /// Choosing "unchanged" turns it off only when the format combo is also on "unchanged". For
        /// example, bit depth "unchanged" with format WAV keeps the flag on.
        /// </summary>
        private void cmbAudioTargetBitRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedIndex != (cmbAudioTargetBitRate.Items.Count - 1))
            {
                oUserSettings.ConvertAudioFiles = true;
                SetConvertButton();
            }
            else if (cmbAudioTargetFormat.SelectedIndex == cmbAudioTargetFormat.Items.Count - 1)
            {
                oUserSettings.ConvertAudioFiles = false;
            }
        }

        /// <summary>
        /// Mirror of the bit depth handler, with the roles of the two combos swapped.
        /// </summary>
        private void cmbAudioTargetFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedIndex != (cmbAudioTargetFormat.Items.Count - 1))
            {
                oUserSettings.ConvertAudioFiles = true;
                SetConvertButton();
            }
            else if (cmbAudioTargetBitRate.SelectedIndex == cmbAudioTargetBitRate.Items.Count - 1)
            {
                oUserSettings.ConvertAudioFiles = false;
            }
        }





        /// <summary>
        /// Stops any running conversion and closes the shared progress window together with this
        /// window.
        /// </summary>
        private void wmBraviBex_Closing(object sender, CancelEventArgs e)
        {
            if (progressWindow != null)
            {
                progressWindow.StopConversion();
                progressWindow.Close();
            }
        }



        /// <summary>
        /// Shows the progress window with all messages. Unchecking hides it and keeps only error
        /// messages.
        /// </summary>
        private void mnuitemNotifications_Checked(object sender, RoutedEventArgs e)
        {
            if (progressWindow != null)
            {
                this.progressWindow.OnlyShowErrors = false;
                progressWindow.Show();
            }
        }

        private void mnuitemNotifications_Unchecked(object sender, RoutedEventArgs e)
        {
            if (progressWindow != null)
            {
                this.progressWindow.OnlyShowErrors = true;
                progressWindow.HideWindow();
            }
        }

        /// <summary>
        /// Opens the audio file browser as a modal dialog. While it is open, its messages go to the
        /// progress window. After OK, the target counts, source statistics, convert button and
        /// default audio format are refreshed.
        /// </summary>
        private void btnSourceAudioFileBrowser_Click(object sender, RoutedEventArgs e)
        {
            AudioFileBrowser abWindow = new AudioFileBrowser(this.oUserSettings, this.NewConversion, this.oProject);
            if (this.progressWindow != null)
                progressWindow.SubscribeWindowToView(abWindow);
            bool? dialogResult = abWindow.ShowDialog();
            if (this.progressWindow != null)
                this.progressWindow.DeSubscribeWindowToView(abWindow);

            if (dialogResult.Value)
            {
                FillTargetAudioFilesStatus();
                FillInputAudioStatistics();
                SetConvertButton();
                AssignTargetAudioFormat();
            }
        }


        private void CORSConvertButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CROSBatchConvertButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void chkRescaleClipGain_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void chkRescaleClipGain_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void chkTranslateClipGain_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clip gain rescaling depends on clip gain translation, so turning translation off also
        /// turns rescaling off.
        /// </summary>
        private void chkTranslateClipGain_Unchecked(object sender, RoutedEventArgs e)
        {
            chkRescaleClipGain.IsChecked = false;
        }

        /// <summary>
        /// Same dependency for volume curves.
        /// </summary>
        private void chkTranslateVolCurves_Unchecked(object sender, RoutedEventArgs e)
        {
            chkRescaleVolCurves.IsChecked = false;
        }

        /// <summary>
        /// The name, location and project-folder handlers all route to one method that derives the
        /// audio folder again.
        /// </summary>
        private void ChangedProjectName(object sender, TextChangedEventArgs e)
        {
            UpdatedProjectNameTargetPath();
        }

        private void TargetProject_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            UpdatedProjectNameTargetPath();
        }

        private void chkCreateProjectFolder_Checked(object sender, RoutedEventArgs e)
        {
            UpdatedProjectNameTargetPath();
        }

        private void chkCreateProjectFolder_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdatedProjectNameTargetPath();
        }

        /// <summary>
        /// TextChanged and Checked handlers can run while InitializeComponent is still creating
        /// controls, so nothing happens until the three checked controls exist. An editable manual
        /// folder follows the location, plus the name when a project folder is created. The
        /// standard option adds the audiofilesFolder name on top of that.
        /// </summary>
        private void UpdatedProjectNameTargetPath()
        {
            if (this.txtTargetAudioFolder != null &&
                this.txtTargetProjectLocation != null &&
                this.chkUseStandardFolder != null
                )
            {
                if (this.txtTargetAudioFolder.IsEnabled &&
                    (bool)!this.chkUseStandardFolder.IsChecked)
                {
                    if ((bool)chkCreateProjectFolder.IsChecked)
                    {
                        // For example, location "D:\out" and name "Mix" give "D:\out\Mix" for a
                        // manual folder.
                        this.txtTargetAudioFolder.Text = Path.Combine(this.txtTargetProjectLocation.Text, this.txtTargetProjectName.Text);
                    }
                    else
                    {
                        this.txtTargetAudioFolder.Text = this.txtTargetProjectLocation.Text;
                    }
                }
                else if ((bool)chkUseStandardFolder.IsChecked)
                {
                    if ((bool)chkCreateProjectFolder.IsChecked)
                    {
                        this.txtTargetAudioFolder.Text = Path.Combine(this.txtTargetProjectLocation.Text, this.txtTargetProjectName.Text, Properties.Resources.audiofilesFolder);
                    }
                    else
                    {
                        this.txtTargetAudioFolder.Text = Path.Combine(this.txtTargetProjectLocation.Text, Properties.Resources.audiofilesFolder);
                    }
                }

            }
        }

        private void chkOverwriteExistingfiles_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Writes the current panel values to the default settings file.
        /// </summary>
        private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            SaveUserSettings();
        }

        /// <summary>
        /// Asks for a shortcut title. Null or empty, as on cancel, does nothing. Otherwise the
        /// settings are saved in the application folder as the title plus the settings extension.
        /// The shortcut is listed only when that save succeeded, with its target format read back
        /// from the new file.
        /// </summary>
        private void AddShortcut_Click(object sender, RoutedEventArgs e)
        {
            string result = ShortcutTitleWindow.Show();
            if (result != null && result != string.Empty)
            {
                string tempSaveSettingsPath = Path.Combine(this.strAppPath, result + Properties.Resources.braviBexFileExtension);
                if (SaveUserSettings(tempSaveSettingsPath))
                {
                    this.shortcuts.Add(new Shortcut(tempSaveSettingsPath, HelperMethods.GetTargetFormatIndexFromSettingsFile(tempSaveSettingsPath)));
                }
            }

        }

        private void Shortcuts_UpdatedByShortcsList(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A shortcut leaves the list only when its file exists, the user confirms, and the file is
        /// deleted. A missing file leaves the list entry in place.
        /// </summary>
        private void RemoveShortcut_Click(object sender, RoutedEventArgs e)
        {
            if (lstShortCuts.SelectedItem != null)
            {
                var removableShortCut = ((Shortcut)lstShortCuts.SelectedItem).FullPath;
                if (File.Exists(removableShortCut))
                {
                    if (ShowDeleteDialog())
                    {
                        this.shortcuts.Remove((Shortcut)lstShortCuts.SelectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a settings file the user picks, starting in the last project folder. If a
        /// conversion exists, it receives the new settings object, since SetUserSettings replaces
        /// the old one.
        /// </summary>
        private void LoadUserSettings_Click(object sender, RoutedEventArgs e)
        {
            Forms.OpenFileDialog openFileDialog = new Forms.OpenFileDialog();
            openFileDialog.Multiselect = false;
            if (this.oUserSettings != null && this.oUserSettings.OpenProjectFolder != String.Empty)
                openFileDialog.InitialDirectory = this.oUserSettings.OpenProjectFolder;

            string filter = "Settings (*" + Properties.Resources.braviBexFileExtension + ")|*" + Properties.Resources.braviBexFileExtension;
            filter += "|All files (*.*)|*.*";
            openFileDialog.Filter = filter;
            openFileDialog.DefaultExt = Properties.Resources.braviBexFileExtension;

            Forms.DialogResult ret = openFileDialog.ShowDialog();
            if (ret == Forms.DialogResult.OK)
            {
                SetUserSettings(openFileDialog.FileName);
                if (this.oUserSettings != null && this.NewConversion != null)
                    this.NewConversion.UserSettings = this.oUserSettings;
            }
        }

        /// <summary>
        /// Adds every file in the folder with the settings extension as a shortcut, except the
        /// default settings file, with its target format read from the file. Invoke runs each add
        /// on the window's thread and waits for it. Errors go only to Debug.Fail, which acts in
        /// debug builds.
        /// </summary>
        private void SearchFilesInFolder(string dirPath)
        {
            try
            {

                foreach (string filePath in Directory.GetFiles(dirPath, "*" + Properties.Resources.braviBexFileExtension))
                {
                    // The default settings file shares the extension and is skipped by name, so it
                    // never appears as a shortcut.
                    if (!filePath.EndsWith(Properties.Resources.braviBexSettings))
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                        (System.Action)(() => this.shortcuts.Add(new Shortcut(filePath, HelperMethods.GetTargetFormatIndexFromSettingsFile(filePath)))));
                    }

                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Fail(ex.ToString());
            }
        }

        /// <summary>
        /// Asks before deleting the selected shortcut's file. It returns true only when the file
        /// was deleted. A failed delete shows the error and logs it.
        /// </summary>
        private bool ShowDeleteDialog()
        {
            string file = ((Shortcut)lstShortCuts.SelectedItem).FullPath;
            if (MessageBox.Show("Remove permanently " + file + "?\n",
                     "Remove shortcut", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    File.Delete(file);
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "File system error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Fire_WriteLog(this, Properties.Resources.deleteerrorLog1 + file + Properties.Resources.deleteerrorLog2, true);
                    Fire_WriteLog(this, ex.ToString(), true);
                    return false;
                }
            }
            else
                return false;
        }

        private void lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A shortcut's settings are applied only after a target format is chosen, because
            // loading can change the target selection.
            if (cmbTargetFormats.SelectedIndex != -1 && lstShortCuts.SelectedItem != null)
            {
                string path = ((Shortcut)lstShortCuts.SelectedItem).FullPath;
                SetUserSettings(path);
            }
        }

        private void lst_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Switches the tree to the track view and clears the clip list first, so no clips from the
        /// old view remain.
        /// </summary>
        private void btnProjectTracks_Click(object sender, RoutedEventArgs e)
        {
            lstClips.ItemsSource = null;
            AddCheckBoxes();
        }

        private void btnProjectFiles_Click(object sender, RoutedEventArgs e)
        {
            lstClips.ItemsSource = null;
            ShowFilesInTreeView();
        }

        /// <summary>
        /// Builds one expanded plain TreeViewItem per distinct source folder, with file name
        /// strings as children. tvTracks_SelectedItemChanged relies on these exact item types to
        /// tell folders from files.
        /// </summary>
        private void ShowFilesInTreeView()
        {
            if (tvTracks.Items != null)
            {
                tvTracks.Items.Clear();
            }

            if (this.oProject != null)
            {
                List<string> folders = this.oProject.FindDistinctFolders();
                List<AbstractFile> files = null;
                TreeViewItem folderItem;
                foreach (string folder in folders)
                {
                    folderItem = new TreeViewItem();
                    folderItem.Header = folder;
                    files = this.oProject.FindFilesByFolder(folder);
                    foreach (AbstractFile file in files)
                    {
                        folderItem.Items.Add(file.FileName);
                    }
                    folderItem.IsExpanded = true;
                    tvTracks.Items.Add(folderItem);
                }
            }
        }

        /// <summary>
        /// Builds a checkbox tree with one group node for standard tracks and one for video tracks,
        /// each created only when that list is not empty. Children carry their Track in
        /// ContainedTrack. Group nodes have none, and the selection handler tells them apart by
        /// their resource header text.
        /// </summary>
        private void AddCheckBoxes()
        {
            if (tvTracks.Items != null)
            {
                tvTracks.Items.Clear();
            }

            if (this.oProject != null)
            {
                if (this.oProject.TrackList.Count > 0)
                {
                    TreeViewItemWithCheckbox newTreeViewItem = new TreeViewItemWithCheckbox();
                    newTreeViewItem.HeaderText = Properties.Resources.standardtracks;
                    newTreeViewItem.IsChecked = true;
                    newTreeViewItem.IsExpanded = true;
                    tvTracks.Items.Add(newTreeViewItem);

                    TreeViewItemWithCheckbox treeViewCheckbox;
                    for (int i = 0; i < this.oProject.TrackList.Count; i++)
                    {
                        treeViewCheckbox = new TreeViewItemWithCheckbox();
                        treeViewCheckbox.HeaderText = this.oProject.TrackList[i].ToString();
                        treeViewCheckbox.IsChecked = this.oProject.TrackList[i].Checked;
                        treeViewCheckbox.IsMuted = this.oProject.TrackList[i].Mute;
                        treeViewCheckbox.ContainedTrack = this.oProject.TrackList[i];
                        newTreeViewItem.Items.Add(treeViewCheckbox);
                    }
                }

                if (this.oProject.VideoTrackList.Count > 0)
                {
                    TreeViewItemWithCheckbox newTreeViewItem = new TreeViewItemWithCheckbox();
                    newTreeViewItem.HeaderText = Properties.Resources.videotracks;
                    newTreeViewItem.IsExpanded = true;
                    tvTracks.Items.Add(newTreeViewItem);

                    TreeViewItemWithCheckbox treeViewCheckbox;
                    for (int i = 0; i < this.oProject.VideoTrackList.Count; i++)
                    {
                        treeViewCheckbox = new TreeViewItemWithCheckbox();
                        treeViewCheckbox.HeaderText = this.oProject.VideoTrackList[i].ToString();
                        treeViewCheckbox.IsChecked = this.oProject.VideoTrackList[i].Checked;
                        treeViewCheckbox.IsMuted = this.oProject.VideoTrackList[i].Mute;
                        treeViewCheckbox.ContainedTrack = this.oProject.VideoTrackList[i];
                        newTreeViewItem.Items.Add(treeViewCheckbox);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the clip list from the selected tree node, told apart by exact type. A folder
        /// gives the clips of all its files, a track gives its clips, a group gives the clips of
        /// all its tracks, and a file name string gives the clips that use that file.
        /// </summary>
        private void tvTracks_SelectedItemChanged(object o, RoutedPropertyChangedEventArgs<object> e)
        {
            if (tvTracks.SelectedItem != null)
            {
                if (tvTracks.SelectedItem.GetType() == typeof(TreeViewItem))
                {
                    lstClips.ItemsSource = null;

                    TreeViewItem selectedTreeViewFileItem = (TreeViewItem)tvTracks.SelectedItem;
                    List<Clip> selectedClips = new List<Clip>();

                    // Folder nodes hold only file name strings, as ShowFilesInTreeView adds them,
                    // so the string loop variable cast holds.
                    foreach (string fileName in selectedTreeViewFileItem.Items)
                    {
                        List<Clip> tempClip = oProject.FindClipsByFileName(fileName);
                        selectedClips.AddRange(tempClip);
                    }
                    lstClips.ItemsSource = selectedClips;
                }
                else if (tvTracks.SelectedItem.GetType() == typeof(TreeViewItemWithCheckbox))
                {

                    if (((TreeViewItemWithCheckbox)tvTracks.SelectedItem).ContainedTrack != null)
                    {
                        lstClips.ItemsSource = null;
                        lstClips.ItemsSource = ((TreeViewItemWithCheckbox)tvTracks.SelectedItem).ContainedTrack.ClipList;
                    }
                    else
                    {
                        // Group nodes are matched by their header text, so these resource strings
                        // must stay the same as the ones AddCheckBoxes uses.
                        if (((TreeViewItemWithCheckbox)tvTracks.SelectedItem).HeaderText == Properties.Resources.standardtracks)
                        {
                            List<Clip> submittedClipList = new List<Clip>();
                            foreach (Track track in this.oProject.TrackList)
                            {
                                Track tempTrack = track;
                                submittedClipList.AddRange(tempTrack.ClipList);

                            }
                            lstClips.ItemsSource = null;
                            lstClips.ItemsSource = submittedClipList;
                        }
                        else if (((TreeViewItemWithCheckbox)tvTracks.SelectedItem).HeaderText == Properties.Resources.videotracks)
                        {
                            List<Clip> submittedClipList = new List<Clip>();
                            foreach (Track track in this.oProject.VideoTrackList)
                            {
                                Track tempTrack = track;
                                submittedClipList.AddRange(tempTrack.ClipList);

                            }
                            lstClips.ItemsSource = null;
                            lstClips.ItemsSource = submittedClipList;
                        }
                    }

                }
                else if (tvTracks.SelectedItem.GetType() == typeof(string))
                {
                    List<Clip> selectedClips = oProject.FindClipsByFileName((string)tvTracks.SelectedItem);
                    lstClips.ItemsSource = selectedClips;
                }
            }
        }

        private void btnSetAsDefault_Click(object sender, RoutedEventArgs e)
        {
            SaveUserSettings();
        }

        private void tabChangedSelected(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from combo boxes and lists inside the tabs, so only
            // events whose source is a TabControl are handled.
            if (e.Source is TabControl)
            {
                if (((TabControl)e.Source).SelectedIndex == 1)
                {
                    if (this.NewConversion != null)
                    {
                        // Entering the conversion tab rebuilds the target model from the current
                        // source, so changes made on the project tab reach the panel.
                        this.newProject = null;
                        this.newProject = CreateNewPrject(cmbTargetFormats.SelectedIndex);
                        if (this.newProject != null)
                        {
                            this.NewConversion.PrepareConversion(newProject);
                            AssignUserInput();
                        }
                    }
                    this.tabChanged = 1;
                }
                else if (((TabControl)e.Source).SelectedIndex == 0)
                {
                    this.tabChanged = 0;

                    if (this.oProject != null && this.newProject != null)
                    {
                        foreach (AudioFile fileRecord in this.newProject.AudioFileList)
                        {
                            // && binds tighter than ||, so this reads as (StatusId above 1 and not
                            // 3) or StatusId equal to -6.
                            if (fileRecord.StatusId > 1 && fileRecord.StatusId != 3 || fileRecord.StatusId == -6)
                            {
                                MessageBoxResult result = MessageBox.Show(Properties.Resources.overwriteProVersion, Properties.Resources.warningMsg, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                                if (result == MessageBoxResult.No)
                                {
                                    // Choosing No moves back to the conversion tab. That raises
                                    // this handler again for tab 1, which rebuilds the target
                                    // model.
                                    e.Handled = true;
                                    ((TabControl)e.Source).SelectedIndex = 1;
                                }
                                else
                                {
                                    ((TabControl)e.Source).SelectedIndex = 0;
                                }
                                // The warning is asked at most once per tab change, however many
                                // files qualify.
                                break;
                            }
                        }

                    }

                }
            }
        }
    }
}
