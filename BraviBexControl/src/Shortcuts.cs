/*
 * Observable collection of Shortcut items, plus static icon file names that come in a normal and a
 * pressed form and are appended to the pack URI in ImageFolder. Each instance also starts with an
 * empty dictionary of file-system watchers keyed by string. ItemsUpdated exposes a private handler
 * field through explicit add and remove accessors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace BraviBexControl
{
    /// <summary>
    /// Create a collection for our shortcut
    /// </summary>
    public class Shortcuts : ObservableCollection<Shortcut>
    {
        /// <summary>
        /// Joined with a name below, for example ImageFolder + PT, this gives the full pack URI of
        /// that icon in the application's Icons resources.
        /// </summary>
        public static string ImageFolder = "pack://application:,,,/Icons/";

        public static string PTpressed = "AvidHelper_Pt_Locator_000.png";
        public static string PT = "AvidHelper_Pt_Locator.png";
        public static string APPpressed = "APP_color_15f_000.png";
        public static string APP = "APP_color.png";
        public static string SEQpressed = "SEQ_color_15f_000.png";
        public static string SEQ = "SEQ_color.png";
        public static string SSpressed = "StartStop_color_15f_000.png";
        public static string SS = "StartStop_color.png";
        public static string STBpressed = "S1AT3_color_15f_000.png";
        public static string STB = "S1AT3_color.png";


        Dictionary<string, FileSystemWatcher> filelogWatchers;

        public Shortcuts()
        {
            filelogWatchers = new Dictionary<string, FileSystemWatcher>();


        }

        event EventHandler itemsUpdated;
        public event EventHandler ItemsUpdated
        {
            add { itemsUpdated += value; }
            remove { itemsUpdated -= value; }
        }
    }
}
