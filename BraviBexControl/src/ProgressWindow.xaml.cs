/*
 * Loads a source session file into a Project and then converts it to a target format, while
 * showing a progress bar and a text log. The load and the conversion each run on a
 * BackgroundWorker. The method that starts each one pumps the message loop with DoEvents until the
 * worker is done, so callers get what looks like a synchronous call. State moves between the
 * stages through shared fields. The load worker fills _sourceProject, StartSilentConvert or
 * NewConversion set _conversion and _targetProject, and any error sent through WriteLog clears
 * _isFinishedOk. Log, progress and show calls go through the Dispatcher because workers, timers
 * and model events call them from other threads. Closing the window only hides it, so one instance
 * can be reused for several runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using System.Windows.Documents;
using BraviBex.Audio_Formats;
using BraviBex.EventHandlers;
using BraviBex.Formats;
using BraviBex.Model;
using FileInfo=System.IO.FileInfo;
using BraviBex;
using MessageBox=System.Windows.MessageBox;

namespace BraviBexControl
{
	/// <summary>
	/// Progress window that loads a source project, converts it to a target format and shows a log.
	/// </summary>
	public partial class ProgressWindow
	{
		#region Fields (16) 

		private bool _closeForm = true;
		private BraviBex.Model.Project _sourceProject; 
		private BraviBex.Model.Project _targetProject;
        private bool _onlyShowErrors = false;

	    private BackgroundWorker _worker = null;
	    private BackgroundWorker _loadWorker = null;
        private Conversion _conversion;
        private bool _convertAudio = false;
        private int _audioType = 0;
        private int _bitRate = 0;
        private string _audioFolder = String.Empty;

        /// <summary>
        /// Holds the folder of the running assembly, taken from its Location when the window is
        /// constructed.
        /// </summary>
        private string _defaultFileLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        private string _settingsFileLocation;
        /// <summary>
        /// When true, RunWorkerCompleted closes the window by itself after a successful or
        /// cancelled conversion. When false, it leaves the window open with the Done button enabled
        /// instead.
        /// </summary>
        private bool _isSilent = false;
        /// <summary>
        /// Cleared by any WriteLog call with isError set, and by a failed or cancelled conversion.
        /// StartSilentConvert returns this flag, so any logged error counts as a failure, even one
        /// that did not stop the run.
        /// </summary>
        private bool _isFinishedOk = true;

		#endregion Fields

        /// <summary>
        /// Raised with false when StartConvert begins. It is raised with true when DoWork reaches
        /// its end, in RunWorkerCompleted, and in StopConversion, so subscribers can get more than
        /// one true for a single run.
        /// </summary>
        public event ProcessFinishedEventHandler ConversionFinished;
        /// <summary>
        /// Reads through _conversion rather than _targetProject, so it returns null until a
        /// Conversion has been created or assigned.
        /// </summary>
        public Project TargetProject { get { return _conversion != null ? _conversion.TargetProject : null; } }

        public bool OnlyShowErrors
        {
            get { return _onlyShowErrors; }
            set { _onlyShowErrors = value; }
        }

        public Conversion NewConversion
        {
            get { return _conversion; }
            // Also caches the conversion's target project in _targetProject, which
            // CheckConversionSettings and DoWork read for stereo, bit-rate and video checks.
            set { _conversion = value; _targetProject = value.TargetProject; }
        }

        public bool ConvertAudio
        {
            get { return _convertAudio; }
            set { _convertAudio = value; }
        }

        public string AudioFolder
        {
            get { return _audioFolder; }
            set { _audioFolder = value; }
        }

        public int TargetAudioType
        {
            get { return _audioType; }
            set { _audioType = value; }
        }

        public int TargetBitRate
        {
            get { return _bitRate; }
            set { _bitRate = value; }
        }

		#region Constructors (1) 

		/// <summary>
		/// Initializes a new instance of the <see cref="ProgressWindow" /> class.
		/// </summary>
		public ProgressWindow()
		{
            // The silent constructor hides Done, so a silent run gives the user only Cancel until
            // completion closes the window.
            InitializeComponent();
            this.pbImportProgress.Maximum = 100;
            this._isSilent = true;
            this.OnlyShowErrors = false;
            this.btnDone.Visibility = Visibility.Hidden;
		}

        /// <summary>
        /// Builds a window for interactive use. RunWorkerCompleted makes Done visible and enabled
        /// here instead of closing the window.
        /// </summary>
        public ProgressWindow(bool anExportWindow)
        {
            InitializeComponent();
            this._isSilent = false;
            this.pbImportProgress.Maximum = 100;
        }
		#endregion Constructors 

		#region Methods (10) 

        /// <summary>
        /// Matches the System.Timers elapsed signature, so it runs on a timer thread. Show must
        /// therefore be marshalled to the window's Dispatcher, and it runs only if the window is
        /// still hidden.
        /// </summary>
        public void timer_Finished(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!this.IsVisible)
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                         new Action(
                             delegate()
                             {
                                 this.Show();
                             }
                                 ));
        }

        /// <summary>
        /// Returns the deserialized settings when the file exists and parses. It returns null when
        /// the file is missing or when deserialization throws. Both outcomes are logged, and the
        /// error case also clears _isFinishedOk through WriteLog. The finally block closes the
        /// reader on every path.
        /// </summary>
        private UserSettings LoadUserSettingsFromFile(String aFilename)
        {
            var settings = new UserSettings();
            if (File.Exists(aFilename))
            {
                StreamReader reader = null;
                try
                {
                    var serializer = new XmlSerializer(typeof(UserSettings));
                    reader = new StreamReader(aFilename);
                    settings = (UserSettings)serializer.Deserialize(reader);
                    WriteLog(this, "User settings file loaded...", false);
                    return settings;
                }
                catch (Exception e)
                {
                    WriteLog(this, "Error reading user settings file", true);
                    WriteLog(this, e.ToString(), true);
                    settings = null;
                    return null;
                }
                finally
                {
                    if (reader != null) { reader.Close(); }
                }
            }
            return null;
        }

        /// <summary>
        /// Loads and converts synchronously from the caller's view. On a load failure it hides the
        /// window and returns false, and StartSilent shows it modally so the user can read the log.
        /// </summary>
        public bool StartSilentConvert(String aSourceProjectPath, String aTargetProjectPath, int aTargetFormat)
        {
            // Resets the run state so that a result from an earlier run on this reused window does
            // not carry over. Done stays disabled until the run ends.
            this._isSilent = true;
            this._isFinishedOk = true;
            this.btnDone.IsEnabled = false;
            this.btnCancel.IsEnabled = true;
            this.Show();
            _loadWorker = new BackgroundWorker();
            InitializeLoadBackgroundWorker(_loadWorker);
            // Blocks, while still pumping messages, until the load worker completes. After that,
            // _sourceProject holds either the loaded project or null.
            StartLoad(aSourceProjectPath, _loadWorker);

            // A null source covers every rejection in LoadProjectType: unknown format, tick-based
            // time base, no clips, the user declining to continue with missing audio, or an
            // exception.
            if (_sourceProject == null)
            {
                MessageBox.Show("Error starting the conversion. No valid source project\r\rSource = " + aSourceProjectPath, "Error loading source project", MessageBoxButton.OK);
                this.btnDone.IsEnabled = true;
                this.btnCancel.IsEnabled = false;
                Hide();
                return false;
            }

            // The source loaded, but something logged an error along the way, for example from the
            // project's own WriteLog events. That still stops the run here.
            if (!_isFinishedOk)
            {
                this.btnDone.IsEnabled = true;
                this.btnCancel.IsEnabled = false;
                Hide();
                return false;
            }

            //We have the source, start the export
            var settings = new UserSettings();

            // Both branches build the same fixed settings. They differ only in the audio subfolder
            // name, "AudioFiles" for format 0 and "Audio Files" otherwise. ConvertAudioFiles
            // starts false here and may be switched on later by CheckConversionSettings.
            if (aTargetFormat == 0)
            {
                settings.IgnoreEmptyTracks = true;
                settings.IgnoreMutedClipsOrTracks = false;
                settings.IgnoreAlternativeTracksOrLayers = true;
                settings.RemoveOverlaps = false;
                settings.UseMarkers = true;
                settings.UsePQData = true;
                settings.TranslateFades = true;
                settings.TranslateVolumeCurves = true;
                settings.RescaleVolume = false;
                settings.RescaleVolumeValue = 0;
                settings.TranslatePanoramaCurves = true;
                settings.TranslateClipGain = false;
                settings.RescaleClipGain = false;

                settings.FrameBasedProject = false;
                settings.FrameRateID = _sourceProject.FrameRateId;
                settings.BlackFill = false;
                settings.BitRate = _sourceProject.BitRate;
                settings.AllFilesToNewFolder = false;
                settings.UseSourceFoldersForAudioFiles = true;
                settings.CreateNonClickFades = false;
                settings.DummyLengthInSeconds = 0;
                settings.EditFades = false;
                settings.IgnoreFades = false;
                settings.KeepFadeTimes = true;
                settings.NewFilesToNewFolder = false;
                settings.TranslateVideo = false;
                settings.UseStandardFolderForAudioFiles = true;
                settings.ConvertAudioFiles = false;
                settings.CreateDummiesForMissingFiles = false;

                settings.FileName = aTargetProjectPath;
                // Splits the target path at its last separator. For example, "D:\proj\mix" gives
                // index 7, ProjectName "mix" and ProjectFolder "D:\proj\". A path that ends with a
                // separator, or has none, leaves both values unset.
                if (!aTargetProjectPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    int index = aTargetProjectPath.LastIndexOf(Path.DirectorySeparatorChar);
                    if (index > -1)
                    {
                        settings.ProjectName = aTargetProjectPath.Substring(index + 1);
                        settings.ProjectFolder = aTargetProjectPath.Remove(index + 1);
                    }
                }
                // NewFolderForAudioFiles is built from the folder parsed out of the target path,
                // before the assignments below replace ProjectName with the source title and
                // ProjectFolder with the source folder.
                settings.NewFolderForAudioFiles = settings.ProjectFolder + "AudioFiles" + Path.DirectorySeparatorChar;
                settings.OverWriteExistingAudioFiles = false;
                settings.ProjectName = _sourceProject.Title;
                settings.SampleRate = (int)_sourceProject.SampleRate;
                settings.SplitAudioFiles = true;
                settings.TargetAudioBitRate = _sourceProject.BitRate;
                settings.TargetAudioFormat = aTargetFormat;

                settings.CreateProjectFolder = false;
                // Final values: ProjectName is the source project's title and ProjectFolder is the
                // source project's folder. These are what the target project constructor below
                // receives.
                settings.ProjectFolder = _sourceProject.Folder;
            }
            else
            {
                settings.IgnoreEmptyTracks = true;
                settings.IgnoreMutedClipsOrTracks = false;
                settings.IgnoreAlternativeTracksOrLayers = true;
                settings.RemoveOverlaps = false;
                settings.UseMarkers = true;
                settings.UsePQData = true;
                settings.TranslateFades = true;
                settings.TranslateVolumeCurves = true;
                settings.RescaleVolume = false;
                settings.RescaleVolumeValue = 0;
                settings.TranslatePanoramaCurves = true;
                settings.TranslateClipGain = false;
                settings.RescaleClipGain = false;

                settings.FrameBasedProject = false;
                settings.FrameRateID = _sourceProject.FrameRateId;
                settings.BlackFill = false;
                settings.BitRate = _sourceProject.BitRate;
                settings.AllFilesToNewFolder = false;
                settings.UseSourceFoldersForAudioFiles = true;
                settings.CreateNonClickFades = false;
                settings.DummyLengthInSeconds = 0;
                settings.EditFades = false;
                settings.IgnoreFades = false;
                settings.KeepFadeTimes = true;
                settings.NewFilesToNewFolder = false;
                settings.TranslateVideo = false;
                settings.UseStandardFolderForAudioFiles = true;
                settings.ConvertAudioFiles = false;
                settings.CreateDummiesForMissingFiles = false;

                settings.FileName = aTargetProjectPath;
                if (!aTargetProjectPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    int index = aTargetProjectPath.LastIndexOf(Path.DirectorySeparatorChar);
                    if (index > -1)
                    {
                        settings.ProjectName = aTargetProjectPath.Substring(index + 1);
                        settings.ProjectFolder = aTargetProjectPath.Remove(index + 1);
                    }
                }
                // Same derivation as the format 0 branch, but with "Audio Files" as the subfolder
                // name. DoWork also looks for that exact spelling when it applies the standard
                // folder.
                settings.NewFolderForAudioFiles = settings.ProjectFolder + "Audio Files" + Path.DirectorySeparatorChar;
                settings.OverWriteExistingAudioFiles = false;
                settings.ProjectName = _sourceProject.Title;
                settings.SampleRate = (int)_sourceProject.SampleRate;
                settings.SplitAudioFiles = true;
                settings.TargetAudioBitRate = _sourceProject.BitRate;
                settings.TargetAudioFormat = aTargetFormat;

                settings.CreateProjectFolder = false;
                settings.ProjectFolder = _sourceProject.Folder;
            }

            // Always passed as false, so CheckConversionSettings takes its non-adjusting branches.
            // In those branches, 32 or 33 bit files force 24 bits and an unsupported audio format
            // forces format 2.
            bool adjustAudioProperties = false;
            _conversion = new Conversion(_sourceProject, settings);
            // Routes the conversion's log messages into this window's log, so its errors also
            // clear _isFinishedOk.
            _conversion.WriteLog += new WriteLogEventHandler(WriteLog);

            // The target format index picks the model class. Every class gets the same name,
            // folder, sample rate, frame rate, bit rate and bit-depth flags from the source. Any
            // index outside 0 to 5 returns false before a conversion starts.
            switch (aTargetFormat)
            {
                case 0:
                    _targetProject = new Soundscapev6x(settings.ProjectName, settings.ProjectFolder, _sourceProject.SampleRate, _sourceProject.FrameRateId, _sourceProject.BitRate, _sourceProject.Bit16, _sourceProject.Bit24, _sourceProject.Bit32);
                    break;
                case 1:
                    _targetProject = new ProToolsv7(settings.ProjectName, settings.ProjectFolder, _sourceProject.SampleRate, _sourceProject.FrameRateId, _sourceProject.BitRate, _sourceProject.Bit16,_sourceProject.Bit24, _sourceProject.Bit32);
                    break;
                case 2:
                    _targetProject = new AppleXML(settings.ProjectName, settings.ProjectFolder, _sourceProject.SampleRate, _sourceProject.FrameRateId, _sourceProject.BitRate, _sourceProject.Bit16, _sourceProject.Bit24, _sourceProject.Bit32);
                    break;
                case 3:
                    _targetProject = new SAMplitude(settings.ProjectName, settings.ProjectFolder, _sourceProject.SampleRate, _sourceProject.FrameRateId, _sourceProject.BitRate, _sourceProject.Bit16, _sourceProject.Bit24, _sourceProject.Bit32);
                    break;
                case 4:
                    _targetProject = new Soundscape(settings.ProjectName, settings.ProjectFolder, _sourceProject.SampleRate, _sourceProject.FrameRateId, _sourceProject.BitRate, _sourceProject.Bit16, _sourceProject.Bit24, _sourceProject.Bit32);
                    break;
                case 5:
                    _targetProject = new SteinbergXML(settings.ProjectName, settings.ProjectFolder, _sourceProject.SampleRate, _sourceProject.FrameRateId, _sourceProject.BitRate, _sourceProject.Bit16, _sourceProject.Bit24, _sourceProject.Bit32);
                    break;
                default:
                    return false;
            }

            this.Title = "BraviBex - Importing " + aSourceProjectPath + " (" + _sourceProject.Format + ") to " + aTargetProjectPath + " (" + _targetProject.Format + ")";

            // Must run before CheckConversionSettings, because that method reads _targetProject's
            // audio file list and stereo count, which this call presumably fills.
            _conversion.PrepareConversion(_targetProject);

            CheckConversionSettings(adjustAudioProperties);

            StartConvert(aTargetProjectPath);

            // Reflects the whole run: the DoWork outcome as set in RunWorkerCompleted, plus any
            // error logged before or during it.
            return _isFinishedOk;
        }

        /// <summary>
        /// Signals "not finished" to ConversionFinished subscribers, starts the conversion worker
        /// with the target path, then pumps messages until the worker is no longer busy. The caller
        /// therefore resumes only after RunWorkerCompleted has run.
        /// </summary>
        public void StartConvert(String aTargetProjectPath)
        {
            Fire_ProcessFinished(this, false);
            this.btnDone.IsEnabled = false;
            this.btnCancel.IsEnabled = true;
            this._worker = new BackgroundWorker();
            InitializeBackgroundWorker(this._worker);

            this._worker.RunWorkerAsync(aTargetProjectPath);

            // DoEvents keeps the window responsive during the wait. It lets progress updates,
            // Dispatcher invokes and the Cancel button run while this loop holds the UI thread.
            while (this._worker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// The wait loop polls _loadWorker, not aWorker. Callers must pass _loadWorker, as
        /// StartSilentConvert does, or the loop does not track the worker that was started.
        /// </summary>
        public void StartLoad(String aFolder, BackgroundWorker aWorker)
        {
            aWorker.RunWorkerAsync(aFolder);

            while (_loadWorker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        #region Background Workers

        /// <summary>
        /// Wires the load handlers. Cancellation is enabled on the worker, but LoadProject never
        /// checks for it, so a load always runs to completion.
        /// </summary>
        public void InitializeLoadBackgroundWorker(BackgroundWorker aLoadgroundWorker)
        {
            aLoadgroundWorker.DoWork += new DoWorkEventHandler(LoadProject);
            aLoadgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadProjectCompleted);
            aLoadgroundWorker.ProgressChanged += new ProgressChangedEventHandler(LoadProgressChanged);
            aLoadgroundWorker.WorkerReportsProgress = true;
            aLoadgroundWorker.WorkerSupportsCancellation = true;
        }

        private void LoadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises ProgressChanged on the thread that created it, which is the
            // UI thread here. Invoke with Render priority then updates the bar synchronously.
            pbImportProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                new Action(
                    delegate()
                    {
                        pbImportProgress.Value = e.ProgressPercentage;
                    }
                        ));
        }

        /// <summary>
        /// Only logs the outcome. Success or failure is judged by the caller from _sourceProject.
        /// An error here sets _isFinishedOk false through WriteLog, which also makes
        /// StartSilentConvert stop.
        /// </summary>
        private void LoadProjectCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                WriteLog(this, "Error loading source project", true);
            else
            {
                if (e.Cancelled)
                    WriteLog(this, "Loading source project cancelled", false);
                else
                    WriteLog(this, "Source project loaded", false);
            }
        }

        /// <summary>
        /// Runs on the worker thread. LoadProjectType catches its own exceptions and returns null,
        /// so _sourceProject is either a usable project or null. The 100% report is sent in both
        /// cases.
        /// </summary>
        private void LoadProject(Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            String path = (String)e.Argument;
            _sourceProject = LoadProjectType(path);
            worker.ReportProgress(100, "Loading source project complete");
        }

        private void InitializeBackgroundWorker(BackgroundWorker aBackgroundWorker)
        {
            aBackgroundWorker.DoWork += new DoWorkEventHandler(DoWork);
            aBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            aBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            aBackgroundWorker.WorkerReportsProgress = true;
            aBackgroundWorker.WorkerSupportsCancellation = true;
        }

        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pbImportProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                 new Action(
                     delegate()
                     {
                         pbImportProgress.Value = e.ProgressPercentage;
                     }
                         ));
        }

        /// <summary>
        /// Runs once per conversion, after DoWork returns or throws. An exception from DoWork
        /// arrives in e.Error, and e.Cancelled is true when DoWork set e.Cancel after seeing
        /// CancellationPending.
        /// </summary>
        private void RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                WriteLog(this, "Error converting", true);
                this.btnDone.Visibility = Visibility.Visible;
                _isFinishedOk = false;
            }

            else
            {
                if (e.Cancelled)
                {
                    WriteLog(this, "Cancelled by user", false);
                    // Close is queued instead of called directly. progressWindow_Closing turns it
                    // into a hide, so the window can be shown again for the next run.
                    if (_isSilent)
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate()
                            {
                                this.Close();
                            }));
                    _isFinishedOk = false;
                }

                else
                {
                    WriteLog(this, "Import complete", false);
                    if (_isSilent)
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate()
                        {
                            this.Close();
                        }));
                }

            }
            // Interactive windows stay open after every outcome, with Done enabled and Cancel
            // disabled. Silent windows get Done only on error, from the first branch above.
            if (!_isSilent)
            {
                this.btnDone.Visibility = Visibility.Visible;
                SetDoneButtonsEnabled();
            }

            // Tells subscribers the run is over after the buttons and _isFinishedOk have been
            // settled.
            Fire_ProcessFinished(this, true);
        }

        /// <summary>
        /// Each enable flag is set through its button's Dispatcher, which keeps the method usable
        /// from non-UI threads.
        /// </summary>
        private void SetDoneButtonsEnabled()
        {
            this.btnDone.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                 new Action(
                     delegate()
                     {
                         this.btnDone.IsEnabled = true;
                     }
                         ));
            this.btnCancel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                 new Action(
                     delegate()
                     {
                         this.btnCancel.IsEnabled = false;
                     }
                         ));
        }

        private void DoWork(Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            String filepath = (String)e.Argument;
            String projectName = String.Empty;
            String projectFolder = String.Empty;

            // Derives the save folder and file name from the target path. For example,
            // "D:\out\mix" gives folder "D:\out\" and name "mix". "D:\out\" gives that whole path
            // as the folder and the target project's title as the name. A path with no separator
            // leaves both empty.
            int index = filepath.LastIndexOf(Path.DirectorySeparatorChar);
            if (!filepath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                if (index > -1)
                {
                    projectName = filepath.Substring(index + 1);
                    projectFolder = filepath.Remove(index + 1);
                }
            }
            else
            {
                projectFolder = filepath;
                projectName = TargetProject.Title;
            }

            String orgProjectFolder = projectFolder;
            // mediaFolder is where converted or moved audio goes. It starts as the save folder and
            // can become empty, which means the audio stays in its source folders.
            String mediaFolder = projectFolder;

            if (_conversion.UserSettings.ConvertAudioFiles)
            {
                int progressValue = 0;

                // A new-folder mode uses NewFolderForAudioFiles, or the project folder if that is
                // empty, and creates it on disk. Otherwise, using source folders blanks the
                // destination.
                if (_conversion.UserSettings.AllFilesToNewFolder || _conversion.UserSettings.NewFilesToNewFolder)
                {
                    mediaFolder = _conversion.UserSettings.NewFolderForAudioFiles;
                    if (mediaFolder == String.Empty)
                        mediaFolder = projectFolder;

                    if (!Directory.Exists(mediaFolder))
                        Directory.CreateDirectory(mediaFolder);
                }
                else if (_conversion.UserSettings.UseSourceFoldersForAudioFiles)
                    mediaFolder = String.Empty;
                 
                // Appends the standard "Audio Files" subfolder unless the path already contains
                // that text. This keeps a folder built with that name from getting it twice.
                if (_conversion.UserSettings.UseStandardFolderForAudioFiles && !_conversion.UserSettings.UseSourceFoldersForAudioFiles)
                {
                    if (!mediaFolder.Contains("Audio Files"))
                    {
                        mediaFolder = mediaFolder + "Audio Files" + Path.DirectorySeparatorChar;
                    }
                }

                // Dummy files are handled before ConvertAll. ConvertAll then writes into
                // mediaFolder using the _audioType and _bitRate set by CheckConversionSettings or
                // the properties. It gets the worker and event args so it can report progress and
                // see cancellation.
                var audioconverter = new AudioConverter();
                audioconverter.WriteLog += new WriteLogEventHandler(WriteLog);
                WriteLog(this, "Converting audio files...", false);

                //First handle dummies
                _conversion.HandleDummyFiles();

                //Convert
                var convertedfiles = audioconverter.ConvertAll(_conversion.TargetProject, _audioType, _bitRate, mediaFolder, worker, e, _conversion.UserSettings);

                // Stops before any media is moved if the user cancelled during audio conversion.
                // Setting e.Cancel makes RunWorkerCompleted take its cancelled branch.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                 // Reads the bar's current value on the UI thread, so that HandleMedia continues
                 // progress from where conversion left it instead of restarting at 0.
                 this.pbImportProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                 {
                     progressValue = (int)this.pbImportProgress.Value;
                 }
                 ));

                //Handle Media task: move, copy and/or relink
                _conversion.HandleMedia(mediaFolder, worker, e, progressValue);

                WriteLog(this, "Number of converted audio files: " + convertedfiles.Count, false);
            }
            else
            {
                // Without audio conversion, media handling starts from progress 0. An empty
                // mediaFolder or source-folder mode is logged as leaving the files in place.
                if (!_conversion.UserSettings.UseSourceFoldersForAudioFiles && mediaFolder!=String.Empty)
                    WriteLog(this, "Putting audiofiles in: " + mediaFolder, false);
                else
                    WriteLog(this, "Not moving audiofiles...", false);
                
                _conversion.HandleMedia(mediaFolder, worker, e, 0);
            }


            // Cancellation is checked again between stages, because media handling can take long
            // and the Cancel button only sets a flag.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // Video is handled only when the settings ask for it and the target project actually
            // has video tracks. The video folder is the save folder with a "Video Files" segment
            // appended.
            if (_conversion.UserSettings.TranslateVideo && _targetProject.VideoTrackCount > 0)
            {
                orgProjectFolder = orgProjectFolder + Path.DirectorySeparatorChar + "Video Files";
                WriteLog(this, "Folder video files: " + orgProjectFolder, false);
               
                _conversion.HandleVideo(orgProjectFolder, worker, e,0);
            }

            //Now perform the actual conversion
            _conversion.StartConversion(_conversion.UserSettings,worker,e);
            // The translation step runs first, and its cancellation check follows. Once past this
            // check, saving always happens. A cancel during the save itself is not observed.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            //Finally save target project in target folder
            if (!Directory.Exists(projectFolder)) 
                Directory.CreateDirectory(projectFolder);
            // Save returns false instead of throwing on failure. The failure is logged as an
            // error, which clears _isFinishedOk, but the worker still completes normally.
            if (TargetProject.Save(projectFolder, projectName))
                WriteLog(this, "Saving target file complete", false);
            else
                WriteLog(this, "An error occured while saving the target session file", true);

            worker.ReportProgress(100,"Convert complete");

            Fire_ProcessFinished(this, true);
        }

        /// <summary>
        /// Detects the format name from the file and creates a matching empty model. It then loads
        /// the file and runs the model's cleanup steps in order: missing audio and video lookup,
        /// unique clip names, and overlap handling. Any rejection returns null. The message boxes
        /// here are shown from whichever thread calls this method, which is the load worker in
        /// StartSilentConvert.
        /// </summary>
        private Project LoadProjectType(String aFile)
        {
            Project sourceProject = null;
            try
            {
                String ext = null;

                String formatName = FormatInfo.GetType(aFile);
                // An empty format name means detection failed, and the method returns null without
                // a message.
                if (formatName != String.Empty)
                {
                    MessageBoxResult resultOfContinue;

                    switch (formatName)
                    {
                        case FormatInfo.FormatStringSSamplitude:
                            sourceProject = new SAMplitude();
                            break;
                        case FormatInfo.FormatStringSSoundScape:
                            sourceProject = new Soundscape();
                            break;
                        case FormatInfo.FormatStringSSoundScape_Native:
                            sourceProject = new Soundscapev6x();
                            break;
                        case FormatInfo.FormatStringAppleXML:
                            sourceProject = new AppleXML();
                            break;
                        case FormatInfo.FormatStringSteinbergXML:
                            sourceProject = new SteinbergXML();
                            break;
                        // This case uses a FormatID constant instead of a FormatString. A match
                        // creates the SteinbergXML variant through its bool constructor.
                        case FormatInfo.FormatIDSteinbergXMLH:
                            sourceProject = new SteinbergXML(true);
                            break;
                        case FormatInfo.FormatStringProTools7:
                            sourceProject = new ProToolsv7();
                            break;
                        default:
                            return null;
                    }

                    //Subscribe to project events
                    SubscribeModelToView(sourceProject);


                    if (sourceProject.Load(aFile, ext))
                    {
                        // A TimeBase of 2 is rejected with a message box, as the inline note says.
                        if (sourceProject.TimeBase == 2) //Tick Based not supported
                        {
                            MessageBox.Show(FormatInfo.TickBasedMessage);
                            return null;

                        }

                        sourceProject.UpdateMissingAudioFiles();
                        if (sourceProject.VideoTrackCount > 0)
                            sourceProject.UpdateMissingVideoFiles();

                        sourceProject.MakeClipNamesUnique();

                        // The file is rejected only when it has neither audio clips nor video
                        // clips.
                        if (sourceProject.ClipList.Count == 0 && sourceProject.VideoClipList.Count == 0)
                        {
                            MessageBox.Show("Sorry, due to a parsing error this tool can not convert your project");
                            return null;
                        }

                        sourceProject.HandleOverlappingClips();

                        if (sourceProject.AudioFilesInError > 0)
                        {
                            // OK keeps the project despite the missing audio files. Cancel, or
                            // closing the box, returns null, and StartSilentConvert then reports
                            // that there is no valid source.
                            resultOfContinue = MessageBox.Show(sourceProject.AudioFilesInError + " missing audio files. Click OK to view conversion window without audio fiiles. \r\r Do you want to proceed anyway?", String.Empty, MessageBoxButton.OKCancel, MessageBoxImage.Error, MessageBoxResult.OK);
                            if (resultOfContinue != MessageBoxResult.OK)
                            {
                                return null;
                            }
                        }
                        return sourceProject;
                    }

                    return null;
                }

                return null;
            }
            catch (Exception e)
            {
                WriteLog(this, "Error loading/interpreting the file " + aFile, true);
                WriteLog(this, e.Message, true);
                return null;
            }
        }

        /// <summary>
        /// Adjusts _conversion.UserSettings and the TargetAudioType and TargetBitRate properties to
        /// fit what the target format supports. Any unsupported bit rate or audio format switches
        /// ConvertAudioFiles on, which DoWork later uses to pick the conversion path.
        /// </summary>
        void CheckConversionSettings(bool aTryToAdjustAudioProperties)
        {
            // Stereo files force split audio for ProTools and Soundscape targets.
            if (_targetProject.AudioFilesInStereo > 0)
            {
                var testType = _targetProject.GetType();
                if (testType == typeof(ProToolsv7) || testType == typeof(ProToolsv5) || testType == typeof(Soundscape) || testType == typeof(Soundscapev6x))
                    _conversion.UserSettings.SplitAudioFiles = true;
            }

            // Every audio file is checked. Settings are only raised or forced, never reset, so the
            // last offending file decides TargetAudioFormat and TargetBitRate.
            foreach (AudioFile audioFile in _targetProject.AudioFileList)
            {
                if (!_targetProject.SupportedBitRates.Contains(audioFile.BitRate))
                {
                    _conversion.UserSettings.ConvertAudioFiles = true;
                    if (aTryToAdjustAudioProperties)
                    {
                        // In adjusting mode, the requested bit rate is kept if the target supports
                        // it. Both modes fall back to 24 when the file is at 32 or 33. Any other
                        // unsupported value only turns conversion on and keeps the current bit
                        // rate.
                        if (_targetProject.SupportedBitRates.Contains(_conversion.UserSettings.TargetAudioBitRate))
                        {
                            TargetBitRate = _conversion.UserSettings.TargetAudioBitRate;
                        }
                        else
                        {
                            if (audioFile.BitRate == 32 || audioFile.BitRate == 33)
                            {
                                _conversion.UserSettings.BitRate = 24;
                                _conversion.UserSettings.TargetAudioBitRate = 24;
                                TargetBitRate = 24;
                            }
                        }
                    }
                    else
                    {
                        if (audioFile.BitRate == 32 || audioFile.BitRate == 33)
                        {
                            _conversion.UserSettings.BitRate = 24;
                            _conversion.UserSettings.TargetAudioBitRate = 24;
                            TargetBitRate = 24;
                        }
                    }
                }

                // Compares the file's format tag, as an int, against the target's list of
                // supported format codes.
                if (!_targetProject.SupportedAudioFormats.Contains((int)audioFile.Format.Tag))
                {
                    _conversion.UserSettings.ConvertAudioFiles = true;
                    if (aTryToAdjustAudioProperties)
                    {
                        if (_targetProject.SupportedAudioFormats.Contains(_conversion.UserSettings.TargetAudioFormat))
                            TargetAudioType = _conversion.UserSettings.TargetAudioFormat;
                        else
                        {
                            _conversion.UserSettings.TargetAudioFormat = 2;
                            TargetAudioType = 2;
                        }
                    }
                    else
                    {
                        _conversion.UserSettings.TargetAudioFormat = 2;
                        TargetAudioType = 2;
                    }

                    var testType = _targetProject.GetType();
                    // For a Soundscape target, this overrides the format 2 fallback, or the kept
                    // format, with FileTypes.TFFV.
                    if (testType == typeof(Soundscape))
                    {
                            _conversion.UserSettings.TargetAudioFormat = (int)FileTypes.TFFV;
                            TargetAudioType = (int)FileTypes.TFFV;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a project's progress events to the bar and its log events to this window. A
        /// null project is ignored.
        /// </summary>
        public void SubscribeModelToView(Project aProject)
        {
            if (aProject == null) return;
            aProject.ProjectProgress += new ProgressEventHandler(OnProjectProgress);
            aProject.WriteLog += new WriteLogEventHandler(WriteLog);
        }

        public void SubscribeWindowToView(AudioFileBrowser aWindow)
        {
            if (aWindow == null) return;
            aWindow.WriteLog += new WriteLogEventHandler(WriteLog);
        }

        public void SubscribeWindowToView(BraviBexWindow aWindow)
        {
            if (aWindow == null) return;
            aWindow.WriteLog += new WriteLogEventHandler(WriteLog);
        }

        /// <summary>
        /// Removing a newly created delegate works, because C# delegate equality compares the
        /// target and the method.
        /// </summary>
        public void DeSubscribeWindowToView(AudioFileBrowser aWindow)
        {
            aWindow.WriteLog -= new WriteLogEventHandler(WriteLog);
        }

        public void OnProjectProgress(object sender, int percent)
        {
            // Projects load on the UI thread (BraviBexWindow) or on the load worker (StartSilent),
            // so the value goes through the Dispatcher.
            pbImportProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                new Action(delegate() { pbImportProgress.Value = percent; }));
        }

        /// <summary>
        /// This is the single log sink for the window, the projects, the conversion and the
        /// converters, and it can be called from any thread. Every error clears _isFinishedOk. In
        /// OnlyShowErrors mode, only errors bring the hidden window up, but every message is still
        /// appended. Exceptions are sent to Debug so that logging never throws back into the
        /// caller.
        /// </summary>
        public void WriteLog(object sender, String aText, bool isError)
        {
            if(isError) _isFinishedOk = false;
            try
            {
                if (OnlyShowErrors)
                {
                    if (isError)
                    {
                        if (!this.IsVisible)
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                   new Action(
                                                       delegate()
                                                           {
                                                               this.Show();
                                                           }
                                                       ));

                        // In errors-only mode, errors get a plain "Error: " prefix. In normal
                        // mode, two carriage returns are added before the prefix so the error
                        // stands apart from the surrounding lines.
                        aText = "Error: " + aText;
                    }
                }
                else
                {
                    if (!this.IsVisible)
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                               new Action(
                                                   delegate()
                                                       {
                                                           this.Show();
                                                       }
                                                   ));
                    if (isError)
                    {
                        aText = "\r\rError: " + aText;
                    }

                }


                // The text is appended and then scrolled into view in two separate Invoke calls.
                // Both are synchronous, so the scroll happens after the append.
                txtLog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(
                            delegate()
                            {
                                txtLog.AppendText(aText + Environment.NewLine);
                            }
                                ));

                txtLog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                            new Action(
                                delegate()
                                {
                                    txtLog.ScrollToEnd();
                                }
                                    ));
            }
            catch (Exception e) { Debug.WriteLine("Error: " + e); }
        }

        public void Fire_ProcessFinished(object sender, bool isFinished)
        {
            if (ConversionFinished != null)
            {
                ConversionFinished(sender, isFinished);
            }
        }

        /// <summary>
        /// Switches the bar into indeterminate mode and resets its range to 0 to 100, with each
        /// property set through a separate Dispatcher call.
        /// </summary>
        public void StartProgress()
        {
            this.pbImportProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                new Action(
                    delegate()
                    {
                        pbImportProgress.IsIndeterminate = true;
                    }
                    ));
            this.pbImportProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                new Action(
                    delegate()
                    {
                        pbImportProgress.Minimum = 0;
                    }
                    ));
            this.pbImportProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                new Action(
                    delegate()
                    {
                        pbImportProgress.Maximum = 100;
                    }
                    ));
        }

        public void StopProgress()
        {
            this.pbImportProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                new Action(
                    delegate()
                    {
                        pbImportProgress.IsIndeterminate = false;
                    }
                    ));
            this.pbImportProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                new Action(
                    delegate()
                    {
                        // Passing null to BeginAnimation removes any animation on Value, so later
                        // assignments to the value show up directly.
                        pbImportProgress.BeginAnimation(System.Windows.Controls.ProgressBar.ValueProperty, null);
                    }
            ));
        }

        /// <summary>
        /// Only requests cancellation. DoWork stops at its next CancellationPending check, and
        /// RunWorkerCompleted reports the cancel. Subscribers are told the run is finished
        /// immediately, before the worker actually stops.
        /// </summary>
        public void StopConversion()
        {
            if (_worker != null)
            {
                _worker.CancelAsync();
                Fire_ProcessFinished(this, true);
            }
        }

        #endregion

        /// <summary>
        /// Requests cancellation only once per run, then hides the window through the Closing
        /// handler. The wait loop in StartConvert keeps running until the worker ends.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (this._worker != null)
            {
                if(!this._worker.CancellationPending)
                    StopConversion();
            }

            this.Close();
        }

        /// <summary>
        /// Done behaves like Cancel. After completion the worker is no longer busy, so the cancel
        /// request has no effect and the window is simply hidden.
        /// </summary>
        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            if (this._worker != null)
            {
                if (!this._worker.CancellationPending)
                    StopConversion();
            }
            this.Close();
        }

        /// <summary>
        /// Every close, from a button, from RunWorkerCompleted or from the title bar, is turned
        /// into a hide queued on the Dispatcher. This keeps the window and its log alive for reuse.
        /// </summary>
        private void progressWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // cancel close
            e.Cancel = true;

            // hide (use Dispatcher for Thread safety):
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new HideWindowDelegate(HideWindow)); 

        }

        public void HideWindow()
        {           
            this.Hide();
        }

        /// <summary>
        /// Writes the log's document as plain text to the chosen .log file. If creating or writing
        /// the file fails, the error goes back into the log, which marks the run as not finished
        /// OK.
        /// </summary>
        private void btnSaveLog_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.DefaultExt = "log";
            dialog.Filter = "Log files (*.log)|*.log";
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            try
            {
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    using (FileStream fs = File.Create(dialog.FileName))
                    {
                        var range = new TextRange(txtLog.Document.ContentStart, txtLog.Document.ContentEnd);

                        range.Save(fs, System.Windows.DataFormats.Text);
                    }
                }
            }
            catch (Exception)
            {
                this.WriteLog(this, "Error opening file: " + dialog.FileName, true);
            }
        }
        #endregion Methods

        private delegate void HideWindowDelegate();

        /// <summary>
        /// Each time visibility changes, the window is docked to the right edge of its owner and
        /// aligned with the owner's top. Windows without an owner keep their position.
        /// </summary>
        private void ProgressWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(this.Owner!=null)
            {
                this.Left = this.Owner.Left + this.Owner.Width;
                this.Top = this.Owner.Top;
            }

        }
	}
}
