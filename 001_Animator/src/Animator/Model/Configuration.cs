/*
 * Holds the editor's settings as one object that is loaded lazily. Each setter calls
 * FirePropertyChanged only when the value actually differs. Instance reads config.xml from the
 * data directory with XmlSerializer on first access, and falls back to the constructor's defaults
 * when the file is missing or cannot be read. Save writes the current values back with the same
 * serializer. As a result, the public parameterless constructor, the public read/write properties
 * and their names together make up the file format: renaming a property changes the XML element it
 * is stored under.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using A5Model.Classes;
using Animator.Classes;

namespace Animator.Model
{
    /// <summary>
    /// The user's settings of the editor: timeline scale and raster, preview browsers, window and
    /// panel layout, program language and the recent projects. Kept in config.xml in the data
    /// directory; Instance loads it, Save writes it.
    /// </summary>
    public class Configuration : A5Model.Model.BindableBase
    {
        /// <summary>
        /// XmlSerializer writes enum members by name. A saved name that no longer exists makes
        /// loading throw, and Instance then falls back to the defaults.
        /// </summary>
        public enum DockingStates
        {
            SideBarOpen,
            SideBarClosed
        }

        /// <summary>
        /// Stays null until Instance is first read. After that it is only replaced by a later
        /// assignment.
        /// </summary>
        private static Configuration instance;

        /// <summary>
        /// Defaults of a first start. Public for the XmlSerializer; use Instance.
        /// </summary>
        public Configuration()
        {
            // XmlSerializer runs this constructor and then sets only the elements found in the
            // file. So any setting missing from a saved file keeps the default given here.
            pixelPerSecond = 100d;
            timeRasterMillis = 100;
            rasterSize = 10;
            // The default language is whatever A5Culture reports as the current program culture.
            programCulture = A5Culture.Instance.ProgramCulture;
            mainWinLeft = 50d;
            mainWinTop = 50d;
            mainWindowWidth = 1280d;
            mainWinHeight = 800d;
            bottomGridHeight = 250d;
            sideBarState = DockingStates.SideBarOpen;
            effectBarVisible = true;
            liveAnimationBarVisible = true;
            propertiesBarVisible = true;
            sceneBarVisible = true;
            sideBarVisible = true;
            // Fields not set here keep the language defaults: useBrowser 0 (the default browser),
            // null browser paths and project file, and mainWinMaximized false.
            recentProjects = new RecentProjectList();
        }

        private static string FileName
        {
            // The path is built again on every read, so it follows whatever data directory
            // StorageHelper returns at that moment.
            get { return Path.Combine(StorageHelper.GetDataDir(), "config.xml"); }
        }

        /// <summary>
        /// The settings, loaded on first use. A missing or unreadable file gives the defaults.
        /// </summary>
        public static Configuration Instance
        {
            get
            {
                if (instance == null)
                {
                    try
                    {
                        // A missing file skips deserialization, leaves instance null and leads to
                        // the defaults below.
                        if (File.Exists(FileName))
                        {
                            using (FileStream stream = new FileStream(FileName, FileMode.Open, FileAccess.Read))
                                instance = (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from opening or parsing the file is logged and swallowed
                        // rather than propagated, so a damaged file also leads to the defaults.
                        Logger.LogError(ex, false);
                    }
                    if (instance == null)
                        instance = new Configuration();
                    // A file can set the list to null. Replacing null here means callers can use
                    // RecentProjects after loading without checking for null.
                    if (instance.RecentProjects == null)
                        instance.RecentProjects = new RecentProjectList();
                }
                return instance;
            }
        }

        /// <summary>
        /// Writes the settings to the data directory.
        /// </summary>
        public void Save()
        {
            string dir = Path.GetDirectoryName(FileName);
            // The directory is created first because opening the file fails when its directory
            // does not exist.
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            // FileMode.Create replaces any existing file, so the whole configuration is rewritten
            // each time.
            using (FileStream stream = new FileStream(FileName, FileMode.Create, FileAccess.Write))
                new XmlSerializer(typeof(Configuration)).Serialize(stream, this);
        }

        private double pixelPerSecond;
        /// <summary>
        /// Timeline scale: pixels per second
        /// </summary>
        public double PixelPerSecond
        {
            get { return pixelPerSecond; }
            set
            {
                // Comparing doubles with == means any difference, however small, counts as a
                // change and raises a notification.
                if (pixelPerSecond == value) return;
                pixelPerSecond = value;
                FirePropertyChanged("PixelPerSecond");
            }
        }

        /// <summary>
        /// With the defaults, 100 ms at 100 pixels per second gives a step of 0.1 × 100 = 10 pixels
        /// on the timeline.
        /// </summary>
        private int timeRasterMillis;
        /// <summary>
        /// Time raster of the timeline in milliseconds
        /// </summary>
        public int TimeRasterMillis
        {
            get { return timeRasterMillis; }
            set
            {
                if (timeRasterMillis == value) return;
                timeRasterMillis = value;
                FirePropertyChanged("TimeRasterMillis");
            }
        }

        private int rasterSize;
        /// <summary>
        /// Raster of the stage in pixels
        /// </summary>
        public int RasterSize
        {
            get { return rasterSize; }
            set
            {
                if (rasterSize == value) return;
                rasterSize = value;
                FirePropertyChanged("RasterSize");
            }
        }

        /// <summary>
        /// The setter does not check the range, so any int is stored and saved as given.
        /// </summary>
        private int useBrowser;
        /// <summary>
        /// Browser of the preview: 0 the system's default browser, 1 to 3 Browser1 to Browser3
        /// </summary>
        public int UseBrowser
        {
            get { return useBrowser; }
            set
            {
                if (useBrowser == value) return;
                useBrowser = value;
                FirePropertyChanged("UseBrowser");
            }
        }

        /// <summary>
        /// Null by default, like Browser2 and Browser3.
        /// </summary>
        private string browser1;
        /// <summary>
        /// Path of a browser program for the preview
        /// </summary>
        public string Browser1
        {
            get { return browser1; }
            set
            {
                if (browser1 == value) return;
                browser1 = value;
                FirePropertyChanged("Browser1");
            }
        }

        private string browser2;
        /// <summary>
        /// Path of a browser program for the preview
        /// </summary>
        public string Browser2
        {
            get { return browser2; }
            set
            {
                if (browser2 == value) return;
                browser2 = value;
                FirePropertyChanged("Browser2");
            }
        }

        private string browser3;
        /// <summary>
        /// Path of a browser program for the preview
        /// </summary>
        public string Browser3
        {
            get { return browser3; }
            set
            {
                if (browser3 == value) return;
                browser3 = value;
                FirePropertyChanged("Browser3");
            }
        }

        /// <summary>
        /// Stored in the XML by enum member name.
        /// </summary>
        private A5Culture.ProgramCultures programCulture;
        /// <summary>
        /// Language of the program, used from the next start
        /// </summary>
        public A5Culture.ProgramCultures ProgramCulture
        {
            get { return programCulture; }
            set
            {
                if (programCulture == value) return;
                programCulture = value;
                FirePropertyChanged("ProgramCulture");
            }
        }

        private bool mainWinMaximized;
        /// <summary>
        /// Saved alongside the bounds below, which keep their last values while the window is
        /// maximized.
        /// </summary>
        public bool MainWinMaximized
        {
            get { return mainWinMaximized; }
            set
            {
                if (mainWinMaximized == value) return;
                mainWinMaximized = value;
                FirePropertyChanged("MainWinMaximized");
            }
        }

        private double mainWinLeft;
        public double MainWinLeft
        {
            get { return mainWinLeft; }
            set
            {
                if (mainWinLeft == value) return;
                mainWinLeft = value;
                FirePropertyChanged("MainWinLeft");
            }
        }

        private double mainWinTop;
        public double MainWinTop
        {
            get { return mainWinTop; }
            set
            {
                if (mainWinTop == value) return;
                mainWinTop = value;
                FirePropertyChanged("MainWinTop");
            }
        }

        private double mainWindowWidth;
        /// <summary>
        /// The element in config.xml is named MainWindowWidth, while the other bounds use the
        /// MainWin prefix.
        /// </summary>
        public double MainWindowWidth
        {
            get { return mainWindowWidth; }
            set
            {
                if (mainWindowWidth == value) return;
                mainWindowWidth = value;
                FirePropertyChanged("MainWindowWidth");
            }
        }

        private double mainWinHeight;
        public double MainWinHeight
        {
            get { return mainWinHeight; }
            set
            {
                if (mainWinHeight == value) return;
                mainWinHeight = value;
                FirePropertyChanged("MainWinHeight");
            }
        }

        /// <summary>
        /// Defaults to 250.
        /// </summary>
        private double bottomGridHeight;
        /// <summary>
        /// Height of the bottom pane (timeline)
        /// </summary>
        public double BottomGridHeight
        {
            get { return bottomGridHeight; }
            set
            {
                if (bottomGridHeight == value) return;
                bottomGridHeight = value;
                FirePropertyChanged("BottomGridHeight");
            }
        }

        private DockingStates sideBarState;
        /// <summary>
        /// Defaults to SideBarOpen.
        /// </summary>
        public DockingStates SideBarState
        {
            get { return sideBarState; }
            set
            {
                if (sideBarState == value) return;
                sideBarState = value;
                FirePropertyChanged("SideBarState");
            }
        }

        private bool sideBarVisible;
        public bool SideBarVisible
        {
            get { return sideBarVisible; }
            set
            {
                if (sideBarVisible == value) return;
                sideBarVisible = value;
                FirePropertyChanged("SideBarVisible");
            }
        }

        private bool effectBarVisible;
        public bool EffectBarVisible
        {
            get { return effectBarVisible; }
            set
            {
                if (effectBarVisible == value) return;
                effectBarVisible = value;
                FirePropertyChanged("EffectBarVisible");
            }
        }

        private bool liveAnimationBarVisible;
        public bool LiveAnimationBarVisible
        {
            get { return liveAnimationBarVisible; }
            set
            {
                if (liveAnimationBarVisible == value) return;
                liveAnimationBarVisible = value;
                FirePropertyChanged("LiveAnimationBarVisible");
            }
        }

        private bool propertiesBarVisible;
        public bool PropertiesBarVisible
        {
            get { return propertiesBarVisible; }
            set
            {
                if (propertiesBarVisible == value) return;
                propertiesBarVisible = value;
                FirePropertyChanged("PropertiesBarVisible");
            }
        }

        private bool sceneBarVisible;
        public bool SceneBarVisible
        {
            get { return sceneBarVisible; }
            set
            {
                if (sceneBarVisible == value) return;
                sceneBarVisible = value;
                FirePropertyChanged("SceneBarVisible");
            }
        }

        private string currentProjectFile;
        /// <summary>
        /// Project file that was open last
        /// </summary>
        public string CurrentProjectFile
        {
            // Null until a project is set; the value is not checked against the file system here.
            get { return currentProjectFile; }
            set
            {
                if (currentProjectFile == value) return;
                currentProjectFile = value;
                FirePropertyChanged("CurrentProjectFile");
            }
        }

        private RecentProjectList recentProjects;
        /// <summary>
        /// Recently opened projects
        /// </summary>
        public RecentProjectList RecentProjects
        {
            get { return recentProjects; }
            set
            {
                // The setter accepts null. Only Instance replaces a null list, and only once at
                // load time.
                if (recentProjects == value) return;
                recentProjects = value;
                FirePropertyChanged("RecentProjects");
            }
        }
    }
}
