/*
 * Dialog that lists the target project's video files and lets the user locate missing ones, either
 * by searching a chosen folder for a file with the same name or by picking a replacement file. The
 * list is bound to clones of the project's entries in the same order. A folder search therefore
 * changes only the clone, while a replacement goes through the project and is then cloned back
 * into the same slot. After each action updateUI enables Ok only when checkStatus finds no
 * unaccepted status. Reset and Cancel rebuild the list from the project.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using System.Windows.Documents;
using System.Windows.Input;

using BraviBex.Model;

namespace BraviBexControl
{
    /// <summary>
    /// Interaction logic for VideoFileBrowser.xaml
    /// </summary>
    public partial class VideoFileBrowser : Window
    {
        UserSettings projUserSettings;
        Conversion project;
        Project sourceProject;
        Project targetProject;
        
        public event BraviBex.EventHandlers.WriteLogEventHandler WriteLog;
        private List<VideoFile> fileList;
        /// <summary>
        /// Assigning a list builds a new list of clones, so edits made through FileList do not
        /// reach the entries that were passed in; the getter returns that copy.
        /// </summary>
        public List<VideoFile> FileList
        {
            get { return fileList; }
            set
            {
                fileList = new List<VideoFile>();
                foreach (VideoFile newVideo in value)
                {
                    // Make a copy of the list and work with that
                    VideoFile newVideoFile = (VideoFile)newVideo.Clone();
                    fileList.Add(newVideoFile);
                }

            }       
        }

        public VideoFileBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The settings and the target project both come from the conversion, and the source
        /// project is kept so the list can be rebuilt on reset.
        /// </summary>
        public VideoFileBrowser(UserSettings aUserSetting, Conversion aConversion, Project aSourceProject)
        {
            InitializeComponent();
            projUserSettings = aConversion.UserSettings;
            project = aConversion;
            sourceProject = aSourceProject;
            targetProject = aConversion.TargetProject;

            FileList = aConversion.TargetProject.VideoFileList;
            lstVideoFiles.ItemsSource = FileList;
        }

        /// <summary>
        /// Raises WriteLog only when there is a subscriber, and always passes this window as the
        /// sender, whatever the first argument is.
        /// </summary>
        protected void Fire_WriteLog(object sender, string aText, bool isError)
        {
            if (WriteLog != null)
                WriteLog(this, aText, isError);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                string oldFile = string.Empty;
                string searchPath = string.Empty;
                
                // The folder dialog is created before the selection check but is shown only once a
                // row is selected.
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

                // Cannot search if nothing was selected in the ListView
                if (lstVideoFiles.SelectedItem == null)
                {
                    MessageBox.Show("Please select a files to search for", "Message", MessageBoxButton.OK);
                    return;
                }

                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The wait cursor is set only after a folder is confirmed, and the finally
                    // block restores the arrow on every exit, including the early return and
                    // errors.
                    this.Cursor = System.Windows.Input.Cursors.Wait;

                    searchPath = dialog.SelectedPath;

                    List<string> searchList = new List<string>();

                    // Get selected ListView item (MP3/WAV/Video)
                    VideoFile videoSelected = (VideoFile)lstVideoFiles.SelectedItem;
                    oldFile = videoSelected.FileName;

                    Fire_WriteLog(this, "trying to find " + oldFile + " withing path " + searchPath, false);

                    searchList.Add(oldFile);
                    // The result is looked up by the same file name; GetValues returns null when
                    // there is no match, and in that case nothing more is logged.
                    NameValueCollection newList = HelperMethods.FindFilesInFolder(searchList, searchPath);

                    Fire_WriteLog(this, "file search for " + oldFile + " completed in " + searchPath, false);
                    // Look for the video with the same name as the original one

                    string[] replacementPaths = newList.GetValues(oldFile);
                    if (replacementPaths != null)
                    {
                        // With two or more matches only the first path is applied; the one-match
                        // branch below applies its path the same way after a different log line.
                        if (replacementPaths.Length > 1)
                        {
                            Fire_WriteLog(this, "Mulitiple replacement videos were found for " + oldFile + " within path " + searchPath, false);
                            Fire_WriteLog(this, "Using the first one, the rest is discarded: " + replacementPaths[0], false);

                            videoSelected.FilePath = replacementPaths[0];
                            videoSelected.GetHeader(videoSelected.FilePath);
                            // The header is reread from the new path and status 2 is set on the
                            // listed clone only; the project's entry is not changed here.
                            videoSelected.StatusId = 2;

                        }
                        else if (replacementPaths.Length == 1)
                        {
                            Fire_WriteLog(this, "One replacement video found for " + oldFile + " within path " + replacementPaths[0], false);

                            videoSelected.FilePath = replacementPaths[0];
                            videoSelected.GetHeader(videoSelected.FilePath);
                            videoSelected.StatusId = 2;
                        }
                        else
                        {
                            Fire_WriteLog(this, oldFile + " was not found within path " + searchPath, false);
                        }
                    }
                }

                // This also runs when the folder dialog is cancelled, so the Ok button and the
                // list are refreshed either way.
                updateUI();
                this.Cursor = System.Windows.Input.Cursors.Arrow; 
            }
            catch (Exception exc)
            {
                Fire_WriteLog(this, "Fault during searach process", true);
                Fire_WriteLog(this, exc.Message, true);
            }
            finally {
                this.Cursor = System.Windows.Input.Cursors.Arrow; 
            }
        }


        private void btnReplaceFile_Click(object sender, RoutedEventArgs e)
        {
            if (lstVideoFiles.SelectedIndex < 0)
                return;
            // The list shows clones; Replace acts on the project's entry at the same place.
            int index = lstVideoFiles.SelectedIndex;
            // This relies on FileList and the project's list having the same order and count,
            // which holds because FileList is cloned from that list in order.
            VideoFile videoSelected = targetProject.VideoFileList[index];
            
            if (videoSelected != null)
            {
                // Configure the 'open file' dialog box
                OpenFileDialog dlg = new OpenFileDialog();
                // Each filter entry is a label and a pattern separated by a bar, and the third
                // entry accepts both extensions.
                dlg.Filter = "Video Files (*.mov)|*.mov|Video Files (*.mp4)|*.mp4|All Video Files|*.mov;*.mp4";
                // Launch the file dialog. The user may select only one file at a time
                Nullable<bool> result = dlg.ShowDialog(); // one file selection
                if (result == true)
                {
                    string fileName = dlg.FileName;
                    // A result of 0 means success; any other code chooses a message in
                    // showReplacementMessage.
                    byte resultCode = targetProject.ReplaceVideoFile(videoSelected, fileName, false);

                    if (resultCode != 0 )
                    {

                        showReplacementMessage(resultCode, videoSelected, fileName);

                    
                    }
                    else // Replacement was successful
                    {
                        // The slot is cloned again from the project only on success, so for any
                        // nonzero code the list keeps its previous copy.
                        FileList[index] = (VideoFile)targetProject.VideoFileList[index].Clone();
                        updateUI();
                    }
                }

            }
            else
            {
                MessageBox.Show("Please select a files to replace first!", "Message", MessageBoxButton.OK);
            }
        }

        // This method will show a new dialog but only 
        // when we have a problem during a file replacement
        private void showReplacementMessage(int resultCode, AbstractFile videoSelected, string fileName)
        {
            // Codes with no branch here, such as 2, show nothing.
            if (resultCode == 1)
            {
                MessageBox.Show("The new file has a different duration as the original one, but will likely generate a working conversion", "Message", MessageBoxButton.OK);
            }
            else if (resultCode == 3)
            {
                MessageBox.Show("The selected replacement file is still missing, please choose a file.", "Message", MessageBoxButton.OK);
            }
            else if (resultCode == 4)
            {
                MessageBox.Show("The new file has the same duration but a different frame rate than the original one", "Message", MessageBoxButton.OK);
            }
        
        }


        private void updateUI()
        {
            if (checkStatus())
                btnOk.IsEnabled = true;
            else
                btnOk.IsEnabled = false;

            // Refresh views
            lstVideoFiles.Items.Refresh();                    
        }

        // If any of the conversion files is in an error state, the checkStatus method returns false
        // leaving the Ok button disabled. This button is only enabled, when all status of the project is ok
        private bool checkStatus()
        {

            // An empty list passes. For example, statuses 2 and -6 give true, while 2 and -1 give
            // false and leave Ok disabled.
            foreach (VideoFile video in FileList)
            {
                // Negative status is bad!
                if ((video.StatusId < 0) && (video.StatusId != -6)) // Different frame rate has a certain status -6 but is accepted
                {
                    return false; // Break on first problem found
                }

            }

            return true;
        }

        private void btnResetList_Click(object sender, RoutedEventArgs e)
        {
            // The project's list is emptied before SetTargetProjectVideo is called. FileList is
            // then cloned again from the project and bound as the list's source.
            targetProject.VideoFileList = new List<VideoFile>(); // Lists will be rebuild during targetProject.CreateTargetProject()
            sourceProject.SetTargetProjectVideo(); // Media files and clip folders might have been reset with new files selected
            
            FileList = targetProject.VideoFileList;
            lstVideoFiles.ItemsSource = FileList;
            updateUI();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Runs the reset with a null event argument, which that handler does not read, before
            // closing with a false result.
            btnResetList_Click(this, null);
            DialogResult = false;
            Close();

        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
