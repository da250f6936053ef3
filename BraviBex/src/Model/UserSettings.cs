/*
 * Holds the user's project conversion options as one flat set of public auto-properties that
 * XmlSerializer can write and read under a UserSettings root element. The constructor sets
 * defaults and then calls ResetValues, which restores the per-project group of options. A handful
 * of properties are set only by the constructor, so they keep their current value across a later
 * reset. There is no validation: any number or string may be stored, and combinations of flags are
 * stored as given.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace BraviBex.Model
{
    /// <summary>
    /// Setting Namespace to an empty string makes the root element carry no XML namespace, and
    /// IsNullable false means a null instance is not written with an xsi:nil marker.
    /// </summary>
    [XmlRoot("UserSettings", Namespace = "", IsNullable = false)]
    [Serializable]
    public class UserSettings
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; it runs before the stored
        /// elements are applied, so any property absent from a saved file keeps the default chosen
        /// here or in ResetValues.
        /// </summary>
        public UserSettings()
        {
            this.CreateProjectFolder = true;
            this.TargetFormatId = string.Empty;
            // ResetValues, called at the end of this constructor, assigns false to this and the
            // next flag, so a new instance ends up with false for both.
            this.IgnoreAlternativeTracksOrLayers = true;
            this.IgnoreMutedClipsOrTracks = true;

            this.SearchForMissingAudioFiles = true;
            this.SearchAudioWithExtension = false;
            this.OverWriteExistingAudioFiles = false;
            this.AllFilesToNewFolder = true;
            this.UseStandardFolderForAudioFiles = true;

            this.NewFolderForAudioFiles = string.Empty;
            this.SearchFolderForAudioFiles = string.Empty;
            this.OpenProjectFolder = string.Empty;
            this.ProjectComments = string.Empty;
            this.FileName = "AmazingProject";

            // Fade lengths in milliseconds; ResetValues never touches them, so a value the user
            // set survives a reset, unlike EditFadeIn and EditFadeOut, which go back to 0.
            this.EditFadeInTimeMillis = 10;
            this.EditFadeOutTimeMillis = 10;

            // Like TargetFormatId and CreateProjectFolder, this is assigned only here, so it keeps
            // its value when ResetValues runs again later.
            this.TargetFormatIndex = -1;
            // Must stay last, because ResetValues overrides earlier assignments to the same
            // properties.
            this.ResetValues();
        }

        /// <summary>
        /// Restores the per-project options to fixed defaults, and can be called again on a live
        /// instance without losing the settings that only the constructor assigns. Flags mostly
        /// return to false; TranslateFades, SearchForMissingAudioFiles, AllFilesToNewFolder and
        /// UseStandardFolderForAudioFiles are the ones that return to true.
        /// </summary>
        public void ResetValues()
        {
            this.ProjectName = string.Empty;
            this.ProjectFolder = string.Empty;
            // SampleRate and BitRate start at 0 while FrameRateID starts at -1; the class only
            // stores these numbers and does not check them.
            this.SampleRate = 0;
            this.FrameRateID = -1;
            this.BitRate = 0;
            this.IgnoreEmptyTracks = false;
            this.IgnoreAlternativeTracksOrLayers = false;
            this.IgnoreMutedClipsOrTracks = false;
            this.RemoveOverlaps = false;
            this.FrameBasedProject = false;
            this.BlackFill = false;
            // Both positions are kept as eight-digit strings rather than numbers, and this class
            // does no parsing or range check on them.
            this.OffSet = "00000000";
            this.RecordStart = "01000000";
            this.TranslateFades = true;
            this.IgnoreFades = false;
            this.CreateNonClickFades = false;
            this.EditFades = false;
            this.KeepFadeTimes = false;
            this.EditFadeIn = 0;
            this.EditFadeOut = 0;
            this.RescaleVolume = false;
            this.RescaleVolumeValue = 0;
            this.TranslateVolumeCurves = false;
            this.TranslatePanoramaCurves = false;
            this.RescaleClipGain = false;
            this.RescaleClipGainValue = 0;
            this.TranslateClipGain = false;
            this.SearchForAllAudioFiles = false;
            this.SearchForMissingAudioFiles = true;
            this.NewFilesToNewFolder = false;
            this.AllFilesToNewFolder = true;
            this.NewFolderForAudioFiles = string.Empty;
            this.SearchFolderForAudioFiles = string.Empty;
            this.OverWriteExistingAudioFiles = false;
            this.UseStandardFolderForAudioFiles = true;
            this.UsePQData = false;
            this.UseMarkers = false;
            this.TranslateVideo = false;
            this.OpenProjectFolder = string.Empty;
            this.ProjectComments = string.Empty;
            this.FileName = "AmazingProject";
            this.UseSourceFoldersForAudioFiles = false;

            this.CreateDummiesForMissingFiles = false;
            // Starts at 10 even though CreateDummiesForMissingFiles starts false, so switching on
            // that flag alone leaves a stored length of 10.
            this.DummyLengthInSeconds = 10;

            this.SplitAudioFiles = false;
            this.ConvertAudioFiles = false;
            this.TargetAudioFormat = 0;
            this.TargetAudioBitRate = 0;
        }

        public string TargetFormatId {
            get;
            set;
        }

        public string ProjectName {
            get;
            set;
        }

        public string ProjectFolder {
            get;
            set;
        }

        public bool UsePQData {
            get;
            set;
        }

        public bool UseMarkers
        {
            get;
            set;
        }

        public int RescaleClipGainValue {
            get;
            set;
        }

        public bool TranslateClipGain {
            get;
            set;
        }

        public bool RescaleClipGain {
            get;
            set;
        }

        public bool TranslatePanoramaCurves {
            get;
            set;
        }

        public int RescaleVolumeValue {
            get;
            set;
        }

        public bool RescaleVolume {
            get;
            set;
        }

        public bool TranslateVolumeCurves {
            get;
            set;
        }

        public bool TranslateVideo
        {
            get;
            set;
        }

        public int EditFadeOut {
            get;
            set;
        }

        public int EditFadeIn {
            get;
            set;
        }

        public int EditFadeInTimeMillis {
            get;
            set;
        }

        public int EditFadeOutTimeMillis {
            get;
            set;
        }

        public bool KeepFadeTimes {
            get;
            set;
        }

        public bool EditFades {
            get;
            set;
        }

        public bool CreateNonClickFades {
            get;
            set;
        }

        public bool IgnoreFades {
            get;
            set;
        }

        public bool TranslateFades {
            get;
            set;
        }

        public string RecordStart {
            get;
            set;
        }

        public string OffSet {
            get;
            set;
        }

        public bool BlackFill {
            get;
            set;
        }

        public bool FrameBasedProject {
            get;
            set;
        }

        public bool RemoveOverlaps {
            get;
            set;
        }

        public bool IgnoreEmptyTracks {
            get;
            set;
        }

        public bool IgnoreAlternativeTracksOrLayers {
            get;
            set;
        }

        public bool IgnoreMutedClipsOrTracks {
            get;
            set;
        }

        public int BitRate {
            get;
            set;
        }

        public int FrameRateID {
            get;
            set;
        }

        public int SampleRate {
            get;
            set;
        }

        public bool SearchForAllAudioFiles {
            get;
            set;
        }

        public bool SearchForMissingAudioFiles {
            get;
            set;
        }

        public bool SearchAudioWithExtension {
            get;
            set;
        }

        /// <summary>
        /// Neither the constructor nor ResetValues assigns this, so it starts at false and a reset
        /// leaves any stored value unchanged.
        /// </summary>
        public bool SearchForSelectedFile {
            get;
            set;
        }
        public bool UseSourceFoldersForAudioFiles
        {
            get;
            set;
        }

        public bool NewFilesToNewFolder {
            get;
            set;
        }

        public bool AllFilesToNewFolder {
            get;
            set;
        }

        public string NewFolderForAudioFiles {
            get;
            set;
        }

        public bool OverWriteExistingAudioFiles {
            get;
            set;
        }

        public bool UseStandardFolderForAudioFiles {
            get;
            set;
        }


        public string FileName {
            get;
            set;
        }

        public string SearchFolderForAudioFiles {
            get;
            set;
        }

        public bool CreateDummiesForMissingFiles {
            get;
            set;
        }

        public int DummyLengthInSeconds {
            get;
            set;
        }

        public string OpenProjectFolder {
            get;
            set;
        }

        public string ProjectComments {
            get;
            set;
        }

        public bool SplitAudioFiles {
            get;
            set;
        }

        public bool ConvertAudioFiles {
            get;
            set;
        }

        public int TargetAudioFormat {
            get;
            set;
        }

        public int TargetAudioBitRate {
            get;
            set;
        }

        public bool CreateProjectFolder {
            get;
            set;
        }

        public int TargetFormatIndex {
            get;
            set;
        }
    }
}
