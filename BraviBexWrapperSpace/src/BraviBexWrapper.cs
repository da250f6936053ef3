/*
 * A single shared object answers file-format questions by index and opens conversion windows. Its
 * query methods pass calls to FormatInfo, check the index range first, and return null, -1 or a
 * default icon rather than throwing. StartWindow and StartSilent each create a window, attach it
 * to a native parent handle and store it in currentBravibexWindow. DestroyBraviBexWindow later
 * stops any conversion on that stored window, closes it and clears the field. Only one window is
 * tracked, so each new start replaces the previous reference.
 */
namespace BraviBexWrapperSpace {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Diagnostics;
    using BraviBex.Model;
    using BraviBexControl;
    
    public sealed class BraviBexWrapper {
        
        /// <summary>
        /// Handle given by the caller; each StartWindow or StartSilent call overwrites it.
        /// </summary>
        private IntPtr mainWindowHandle;
        
        /// <summary>
        /// The most recently started window; null before the first start and after
        /// DestroyBraviBexWindow has handled it.
        /// </summary>
        private Window currentBravibexWindow;
        
        /// <summary>
        /// Created once during type initialization, so Instance returns the same object on every
        /// call.
        /// </summary>
        private static readonly BraviBexWrapper instance = new BraviBexWrapper();
        
        public static BraviBexWrapper Instance {
            get {
                return instance;
            }
        }
        
        /// <summary>
        /// Returns null for an index outside 0..Length-1; with three extensions, both -1 and 3 give
        /// null. The array is fetched again for the read, and any exception from that read is
        /// logged and also gives null.
        /// </summary>
        public string GetKnownExtension(int index) {
            if (((index < 0) 
                        || (index >= FormatInfo.GetKnownExtensions().Length))) {
                return null;
            }
            try {
                return FormatInfo.GetKnownExtensions()[index];
            }
            catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine("Exception on GetKnownExtension: " + ex);
                return null;
            }
        }
        
        public string GetTargetExtension(int index) {
            if (((index < 0) 
                        || (index >= FormatInfo.GetTargetExtensions().Length))) {
                return null;
            }
            try {
                return FormatInfo.GetTargetExtensions()[index];
            }
            catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine("Exception on GetTargetExtension: " + ex);
                return null;
            }
        }
        
        /// <summary>
        /// This count is the upper bound that GetKnownFileFormatDescription checks indexes against.
        /// </summary>
        public int GetKnownFileFormatCount() {
            return FormatInfo.GetKnownFileFormatDescriptions().Count;
        }
        
        /// <summary>
        /// Passes the FormatInfo result through unchanged, and uses -1 to mean that FormatInfo
        /// threw.
        /// </summary>
        public int GetKnownFileFormatIndex(string aFilePath) {
            try {
                return FormatInfo.GetFileFormatDescriptionIndex(aFilePath);
            }
            catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine("Exception on GetKnownFileFormatIndex" + ex);
                return -1;
            }
        }
        
        public string GetKnownFileFormatDescription(int index) {
            if (((index < 0) 
                        || (index >= FormatInfo.GetKnownFileFormatDescriptions().Count))) {
                return null;
            }
            try {
                return FormatInfo.GetKnownFileFormatDescriptions()[index];
            }
            catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine("Exception on GetKnownFileFormatDescription: " + ex);
                return null;
            }
        }
        
        /// <summary>
        /// An out-of-range index falls back to the default icon instead of null, but an exception
        /// during the read still returns null.
        /// </summary>
        public string GetKnownFileFormatIconFile(int index) {
            if (((index < 0) 
                        || (index >= FormatInfo.GetKnowFileFormatIcons().Length))) {
                return FormatInfo.GetDefaultBraviBexIcon();
            }
            try {
                return FormatInfo.GetKnowFileFormatIcons()[index];
            }
            catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine("Exception on GetKnownFileFormatIconFile: " + ex);
                return null;
            }
        }
        
        /// <summary>
        /// This count is the upper bound that GetTargetFormatDescription checks indexes against.
        /// </summary>
        public int GetTargetFormatsCount() {
            return FormatInfo.GetConversionTargetFormats().Length;
        }
        
        public string GetTargetFormatDescription(int index) {
            if (((index < 0) 
                        || (index >= FormatInfo.GetConversionTargetFormats().Length))) {
                return null;
            }
            try {
                return FormatInfo.GetConversionTargetFormats()[index];
            }
            catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine("Exception on GetTargetFormatDescription: " + ex);
                return null;
            }
        }
        
        /// <summary>
        /// Neither index is range-checked here; both go straight to FormatInfo.
        /// </summary>
        public bool CanConvert(int knownFileFormatIndex, int targetFormatIndex) {
            return FormatInfo.CanConvert(knownFileFormatIndex, targetFormatIndex);
        }
        
        /// <summary>
        /// Shows the conversion window modally and returns true once ShowDialog returns, whatever
        /// the dialog result. It returns false if any step throws, after a Debug.Fail.
        /// </summary>
        public bool StartWindow(IntPtr aParentWindowHandle, IntPtr aPointerToWindowHandle, string aSourceFilePath, string aTargetFilePath, int aFormat) {
            try {
                // The format extension is removed from the target path before the path reaches the
                // window.
                aTargetFilePath = HelperMethods.RemoveFormatExtension(aTargetFilePath);
                currentBravibexWindow = new BraviBexWindow(aSourceFilePath, aTargetFilePath, aFormat);
                WindowInteropHelper wih = new WindowInteropHelper(currentBravibexWindow);
                // Owning the window by the native handle lets CenterOwner place it over that
                // parent.
                wih.Owner = aParentWindowHandle;
                mainWindowHandle = aPointerToWindowHandle;
                currentBravibexWindow.ShowInTaskbar = false;
                // Subscribed here so DestroyBraviBexWindow can unsubscribe before it closes the
                // window.
                currentBravibexWindow.Closed += this.OnConversionWindow_Closed;
                currentBravibexWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog blocks until the window closes; casting a null result to bool would
                // throw, and the catch would turn that into false.
                if ((bool)currentBravibexWindow.ShowDialog()) {
                }
                return true;
            }
            catch (Exception ex) {
                System.Diagnostics.Debug.Fail("Exception On StartWindow", ex.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Runs the conversion in a ProgressWindow without the setup window and returns its result.
        /// There is no try/catch here, so exceptions reach the caller.
        /// </summary>
        public bool StartSilent(IntPtr aParentWindowHandle, IntPtr aPointerToWindowHandle, string aSourceFilePath, string aTargetFilePath, int aFormat) {
            currentBravibexWindow = new ProgressWindow();
            WindowInteropHelper wih = new WindowInteropHelper(currentBravibexWindow);
            wih.Owner = aParentWindowHandle;
            mainWindowHandle = aPointerToWindowHandle;
            aTargetFilePath = HelperMethods.RemoveFormatExtension(aTargetFilePath);
            bool res = ((ProgressWindow)currentBravibexWindow).StartSilentConvert(aSourceFilePath, aTargetFilePath, aFormat);
            // On success the progress window is closed; on failure it is shown modally if not
            // already visible, which blocks the caller until the user closes it.
            if (res) {
                currentBravibexWindow.Close();
            }
            else {
                if ((currentBravibexWindow.IsVisible == false)) {
                    currentBravibexWindow.ShowDialog();
                }
            }
            return res;
        }
        
        /// <summary>
        /// The branch follows aWindow's exact runtime type, but the stored window is what gets cast
        /// and closed; if its type differs, the cast throws and false is returned. Returns true
        /// when nothing is stored.
        /// </summary>
        public bool DestroyBraviBexWindow(Window aWindow) {
            System.Diagnostics.Debug.WriteLine("Start Destroy Conversion Window");
            try {
                if ((currentBravibexWindow != null)) {
                    if ((aWindow.GetType() == typeof(BraviBexWindow))) {
                        BraviBexWindow wnd = ((BraviBexWindow)(currentBravibexWindow));
                        // Stops any running child conversion before closing, so the conversion
                        // does not outlive its window.
                        if ((wnd.ProgressWindow != null)) {
                            wnd.ProgressWindow.StopConversion();
                            wnd.ProgressWindow = null;
                        }
                        // Unsubscribing first keeps the Closed handler from running during this
                        // teardown.
                        wnd.Closed -= this.OnConversionWindow_Closed;
                        wnd.Close();
                        wnd = null;
                        currentBravibexWindow = null;
                    }
                    else {
                        if ((aWindow.GetType() == typeof(ProgressWindow))) {
                            ProgressWindow wnd = ((ProgressWindow)(currentBravibexWindow));
                            // Stops the silent conversion before the progress window is closed.
                            wnd.StopConversion();
                            wnd.Closed -= this.OnConversionWindow_Closed;
                            wnd.Close();
                            wnd = null;
                            currentBravibexWindow = null;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex) {
                System.Diagnostics.Debug.Fail("Exception on DestroyBraviBexWindow", "Exception: " + ex.Message);
                return false;
            }
        }
        
        public void OnConversionWindow_Closed(object sender, EventArgs e) {
        }
    }
}
