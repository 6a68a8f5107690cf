/*
 * Code-behind for the editor's main window. The constructor runs first. It builds the CefSharp
 * browser stage and publishes it and the time cursor through static fields. It then binds
 * configuration-driven menus and the zoom slider, hooks the time cursor, the 40 ms play timer, the
 * rulers and the selection events, and waits on the splash screen's outcome before building the
 * menu. Licence changes rebuild the menu and rerun UpdateFeatureVisibility, which has the final
 * say over several controls. Preview mouse events are passed straight to designerCanvas.
 * LoadAddOns loads add-on assemblies from disk, and CreateTemplateMenu adds a template menu once,
 * if any templates exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using A5Interfaces;
using Animator.CEF;
using Animator.Classes;
using A5Model.AddOnLicensing;
using Animator.Lic;
using Animator.Model;
using Animator.View;
using Animator.Windows;
using SplashScreen = Animator.Windows.SplashScreen;

namespace Animator
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {

        private List<EasingItem> easings = new List<EasingItem>();
        private List<EasingItem> customEasings = new List<EasingItem>();
        /// <summary>
        /// Starts as null and is not set by the constructor, so Instance_LicenseChanged can pass
        /// null to CopyOutputFilesToProject if the licence changes before a project is assigned.
        /// </summary>
        public Project currentProject = null;
        private ProjectViewModel projectViewModel = null;
        public Scene currentScene = null;

        private AnimationCollectionViewModel animationCollectionViewModel = null;

        /// <summary>
        /// Backing field for the read-only CurrentStoryboard property, so only this class can
        /// replace the storyboard.
        /// </summary>
        private Storyboard currentStoryboard;
        private List<ElementView> elementViews = new List<ElementView>();
        private LiveAnimationSetCollection liveAnimationSets;
        private LiveAnimationSetCollection customLiveAnimationSets;
        private TimeToPositionConverter timeConverter;
        /// <summary>
        /// Created in the constructor with a 40 ms interval, which gives about 25 ticks per second
        /// when started; each tick goes to playTimer_Tick.
        /// </summary>
        private DispatcherTimer playTimer;
        private bool isOutputActive;
        private List<JavaScriptFunctionWindow> JSWindows;
        /// <summary>
        /// Public and created with a null argument in the constructor, so code outside the window
        /// can read or replace the key-frame selection.
        /// </summary>
        public SelectionService keyFrameSelectionService = null;
        private Point? lastMousePosition;
        private bool isDragStarted;
        private DispatcherTimer delayTimer;
        private CefSharpBrowser webControl;
        /// <summary>
        /// Static copies of this window's browser control and time cursor, assigned in the
        /// constructor; if several MainWindow instances are built, the last one constructed is what
        /// every caller sees.
        /// </summary>
        public static CefSharpBrowser StaticWebControl;
        public static TimePointer StaticTimePointer;
        /// <summary>
        /// Both are left null unless LoadAddOns finds an AddOns directory; the dictionary is keyed
        /// by DLL file name without extension.
        /// </summary>
        private IEnumerable<IAddOn> addOns;
        private Dictionary<string, Assembly> dynamicManagedAssemblies;
        public static bool StaticIsInRecordMode;
        private DateTime playStartTime;
        private Dictionary<Element, List<KeyFrame>> leftKeyFrames;
        private Dictionary<Element, List<KeyFrame>> topKeyFrames;
        private Dictionary<Element, List<KeyFrame>> bezierKeyFrames;
        private Dictionary<Element, List<KeyFrame>> widthKeyFrames;
        private Dictionary<Element, List<KeyFrame>> heightKeyFrames;
        private Dictionary<Element, List<DelayedValueContainer>> leftDelayedValues;
        private Dictionary<Element, List<DelayedValueContainer>> topDelayedValues;
        private Dictionary<Element, List<DelayedValueContainer>> bezierDelayedValues;
        private Dictionary<Element, List<DelayedValueContainer>> widthDelayedValues;
        private Dictionary<Element, List<DelayedValueContainer>> heightDelayedValues;
        private Dictionary<Element, Rect> elementBounds;
        private bool isDragging;
        private bool isResizing;
        private bool isRotating;
        private bool isSkewing;
        private bool hasPendingChanges;
        private Point dragStartPoint;
        private Point dragCurrentPoint;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        public System.Windows.Forms.SaveFileDialog exportWX5Dialog;
        private bool isInitialized;
        /// <summary>
        /// Caches the Templates menu so CreateTemplateMenu adds it to mainMenu at most once.
        /// </summary>
        private MenuItem templateMenuContainer = null;
        private bool isFirstActivation = true;
        private DataObject pendingElementData = null;
        private DataObject attachedElementData = null;
        private Control pressedButton = null;
        private Point? dragStartPosition = null;
        private KeyFrame selectedKeyFrame = null;
        private AnimationViewModel selectedAnimation = null;
        private AnimationViewModel previousAnimation = null;
        private bool isScrolling = false;
        private ScrollViewer timelineScrollViewer = null;

        /// <summary>
        /// Boolean dependency property, false by default; every change of value is routed through
        /// OnIsInRecordModeChanged.
        /// </summary>
        public static readonly DependencyProperty IsInRecordModeProperty =
            DependencyProperty.Register("IsInRecordMode", typeof(Boolean), typeof(MainWindow),
            new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsInRecordModeChanged )));

        /// <summary>
        /// Each command is created with no name or input gestures and does nothing until a
        /// CommandBinding on the window handles it; the instances are static, so all windows share
        /// them.
        /// </summary>
        public static System.Windows.Input.RoutedCommand CopyWithAnimation = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand CopyKeyFrames = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand BringForward = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand BringToFront = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand SendBackward = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand SendToBack = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand Group = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand UnGroup = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand Export = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ExportAsGif = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ExportWebSiteX5 = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ShowConfig = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand DeleteScene = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand TogglePropertiesCommand = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ToggleSceneBarCommand = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ToggleLiveAnimationCommand = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ToggleEffectsCommand = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand CreateNewLiveAnimation = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ApplyFocusedLiveAnimation = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand EditLiveAnimationName = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand DeleteLiveAnimation = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ApplyFocusedEffect = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand DuplicateScene = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand PlayPause = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand Rewind = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand Forward = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand StepForward = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand StepBackward = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand MoveLeft = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand MoveRight = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand MoveUp = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand MoveDown = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand Preview = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand PreviewBrowser1 = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand PreviewBrowser2 = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand PreviewBrowser3 = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand InsertKeyFrame = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand ConvertToBezierPath = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand PreviewAll = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand PreviewCurrentScene = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand PreviewAllGsap = new System.Windows.Input.RoutedCommand();
        public static System.Windows.Input.RoutedCommand OpenForum = new System.Windows.Input.RoutedCommand();

        public event PropertyChangedEventHandler PropertyChanged;

        public Storyboard CurrentStoryboard
        {
            get
            {
                return currentStoryboard;
            }
        }

        public MainWindow()
        {
            App.SplashScreen.SplashInfo(50 + 30, Animator.Properties.Resources.Hauptfensterwirdgela);
            // Has to run before any named XAML element is used, including btnUndoBreadcrumbs,
            // propertiesControl, innerCanvas and myTimeCursor further down.
            this.InitializeComponent();



            InitCommands();
            // Pack URI pointing into the WebAnimator assembly's resources; BitmapFrame.Create
            // throws if the icon is not embedded there.
            Uri iconUri = new Uri("pack://application:,,,/WebAnimator;component/" + "Res/Images/WAPlus.ico", UriKind.RelativeOrAbsolute);


            this.Icon = BitmapFrame.Create(iconUri);
            this.Topmost = false;
            // The undo breadcrumbs button, btnStart and btnPreview only become visible when a
            // debugger is attached; btnPreview is hidden otherwise.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                this.btnUndoBreadcrumbs.Visibility = System.Windows.Visibility.Visible;
            }
            keyFrameSelectionService = new SelectionService(null);
            JSWindows = new List<JavaScriptFunctionWindow>();
            App.SplashScreen.SplashInfo(50 + 50, Animator.Properties.Resources.Einstellungenwerdenü);
            // Gives the properties panel a reference back to this window before any project or
            // scene exists.
            propertiesControl.mainWindow = this;
            // Erstmal Web CefSharp Browser dynamisch erstellen:

            this.webControl = new CefSharpBrowser()
            {
                Width = 2200,
                Height = 1500,

                MinWidth = 20,
                MinHeight = 20,
            };

            // Inserted at index 0 so the browser is drawn beneath the canvas's other children that
            // share its ZIndex, since later children render on top.
            this.innerCanvas.Children.Insert(0, this.webControl);
            // Published only after the control is created, so anything reading StaticWebControl
            // before this constructor runs gets null.
            StaticWebControl = webControl;
            StaticTimePointer = this.myTimeCursor;
            this.btnPreview.Visibility = Visibility.Hidden;
            if (Debugger.IsAttached)
            {
                btnStart.Visibility = Visibility.Visible;
                this.btnPreview.Visibility = Visibility.Visible;
            }

            SetTimeCursorDataContext();
            // The window listens for configuration changes, and the raster menus and
            // pixel-per-second slider bind straight to the same singleton instance.
            Model.Configuration.Instance.PropertyChanged += new PropertyChangedEventHandler(Instance_PropertyChanged);
            menuTimeRaster.DataContext = Model.Configuration.Instance;
            menuShowRaster.DataContext = Model.Configuration.Instance;
            sliderPixelPerSecond.DataContext = Model.Configuration.Instance;
            RestoreWindowPlacement();

            // FindResource throws if no TimeConverter resource is in scope, so the XAML must
            // declare it.
            timeConverter = (TimeToPositionConverter)this.FindResource("TimeConverter");

            //Manuell in myTimeCursor das DependencyProperty CurrentTime setzen, da nicht auf der UI geändert wird und der Binding daher nicht wird.
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(TimePointer.CurrentTimeProperty, typeof(TimePointer));
            dpd.AddValueChanged(myTimeCursor, OnCurrentTimeChanged);

            playTimer = new DispatcherTimer(DispatcherPriority.Normal);
            playTimer.Tick += new EventHandler(playTimer_Tick);
            playTimer.Interval = TimeSpan.FromMilliseconds(40);




            // Both rulers receive designerCanvas, so they must be injected after
            // InitializeComponent has created it.
            horizontalRuler.InjectDependencies(designerCanvas);
            verticalRuler.InjectDependencies(designerCanvas);

            // Auswahlservice observieren. Im Besonderen, um den Zustand der Z-Index buttons zu beeinflussen...
            designerCanvas.SelectionService.ElementSelectionChanged += SelectionService_SelectionChanged;
            // Zoom-order button states follow ButtonStateChanged, while selection changes go to
            // SelectionService_SelectionChanged.
            designerCanvas.SelectionService.ButtonStateChanged += SelectionService_ButtonStateChanged;

            
            // A false result keeps the constructor in the polling loop below until the splash
            // screen sets either ShouldShutDown or CorrectCodeEntered.
            var result = App.SplashScreen.SplashClose();
            if (!result)
            {
                // Polls every 50 ms on the constructing thread, which blocks this window's UI
                // thread while waiting; the splash screen has to set these static flags from its
                // own dispatcher.
                while (!SplashScreen.ShouldShutDown && !SplashScreen.CorrectCodeEntered)
                {
                    if (SplashScreen.ShouldShutDown)
                    {
                        if (SplashScreen.Current != null)
                        {
                            SplashScreen.Current.Dispatcher.Invoke(new Action(BatchBuildPage));
                        }
                        System.Windows.Application.Current.Shutdown();
                    }
                    else if (SplashScreen.CorrectCodeEntered)
                    {

                        break;
                    }
                    // After the sleep the flags are checked again; once ShouldShutDown is seen,
                    // BatchBuildPage runs synchronously on the splash screen's dispatcher and
                    // shutdown is requested, after which the loop condition ends the loop.
                    Thread.Sleep(50);

                    if (SplashScreen.ShouldShutDown)
                    {
                        if (SplashScreen.Current != null)
                        {
                            SplashScreen.Current.Dispatcher.Invoke(new Action(BatchBuildPage));
                        }
                        System.Windows.Application.Current.Shutdown();
                    }
                    else if (SplashScreen.CorrectCodeEntered)
                    {

                        break;
                    }
                }
            }
            // Reached either after the code was accepted or after shutdown was requested, so the
            // menu is built in both cases.
            BatchBuildMenu();
            // Subscribed last, so closing the timeline editor cannot reach this window before
            // construction has finished.
            timelineEditor.CloseRequested += new EventHandler(TimelineEditor_CloseRequested1);


        }

        /// <summary>
        /// Each feature flag maps directly to the visibility of one control; the effects flag caps the
        /// View > Effects setting that the effects tab is bound to. Call this again whenever the
        /// licence edition can change.
        /// </summary>
        private void UpdateFeatureVisibility()
        {
            grpJavaScript.Visibility = ProgramFeatures.GetVisibility(ProgramFeatures.HasJavaScriptEditor);
            btnAddButton.Visibility = ProgramFeatures.GetVisibility(ProgramFeatures.HasButtonElement);
            btnAddAudio.Visibility = ProgramFeatures.GetVisibility(ProgramFeatures.HasAudioElement);
            btnAddVideo.Visibility = ProgramFeatures.GetVisibility(ProgramFeatures.HasVideoElement);
            menuNewLiveAnimation.Visibility = ProgramFeatures.GetVisibility(ProgramFeatures.HasCustomLiveAnimations);
            // The compound AND can only turn the effects bar off: a build without effects forces
            // it false, while a build with effects leaves the user's setting unchanged.
            Model.Configuration.Instance.EffectBarVisible &= ProgramFeatures.HasEffects;
            // The buy menu and preview watermark both depend only on IsDemo here, and a debugger
            // session shows the watermark regardless.
            menuBuy.Visibility = Licensing.Instance.IsDemo() ? Visibility.Visible : Visibility.Collapsed;
PreviewWatermark.Visibility = Licensing.Instance.IsDemo() ? Visibility.Visible : Visibility.Collapsed;
            if (Debugger.IsAttached)
                PreviewWatermark.Visibility = Visibility.Visible;
        }

        void Instance_LicenseChanged(object sender, EventArgs e)
        {
            BatchBuildMenu();
            // The second argument is true for a demo licence or the Pro variant and false for
            // every other variant.
            StorageHelper.Instance.CopyOutputFilesToProject(currentProject, Licensing.Instance.IsDemo() || Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Pro);
            // The buy menu is shown for Server and AnimatorLight and hidden otherwise, but
            // UpdateFeatureVisibility runs right after and sets menuBuy again from IsDemo alone,
            // so that value is what remains.
            if (Licensing.Instance.ProgramVariant == Constants.ProgramVariants.Server ||
                Licensing.Instance.ProgramVariant == Constants.ProgramVariants.AnimatorLight
                )
                this.menuBuy.Visibility = Visibility.Visible;
            else
                menuBuy.Visibility = Visibility.Hidden;
            UpdateFeatureVisibility();
        }

        private void MainWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Left-button press and right-button release set Handled from the canvas's return
            // value, which stops further routing when the canvas claims the event.
            bool handled = designerCanvas.HandlePreviewMouseLeftButtonDown();
            e.Handled = handled;
        }

        private void MainWindow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Move and left-button release are forwarded without setting Handled, so the window's
            // other handlers still receive them.
            designerCanvas.HandlePreviewMouseMove();
        }

        private void MainWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            designerCanvas.HandlePreviewMouseLeftButtonUp();
        }


        private void MainWindow_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool handled = designerCanvas.HandlePreviewMouseRightButtonUp();
            e.Handled = handled;
        }

        private void LoadAddOns()
        {
            // Returns early when there is no AddOns folder under the program directory, leaving
            // addOns and dynamicManagedAssemblies null.
            String dir = Path.Combine(StorageHelper.GetProgramDir(), "AddOns");
            if (!Directory.Exists(dir)) return;
            addOns = new List<IAddOn>();
            dynamicManagedAssemblies = new Dictionary<string, Assembly>();
            // Only top-level files whose names start with AddOn and end in .dll are loaded.
            string[] fileNames = Directory.GetFiles(dir, "AddOn*.dll", SearchOption.TopDirectoryOnly);
            foreach (string s in fileNames)
            {
                var fileName = Path.GetFileNameWithoutExtension(s);
                // LoadFile throws on a file that is not a managed assembly, which aborts the
                // remaining files.
                Assembly assembl = Assembly.LoadFile(s);
                dynamicManagedAssemblies.Add(fileName, assembl);
                // The type name is built from the file name: AddOnFoo.dll must contain a type
                // named AddOnFoo.AddOn. If the type or its public parameterless constructor is
                // missing, the lookup yields null and the following call throws.
                Type type = assembl.GetType(fileName + ".AddOn");
                IAddOn addOn = (IAddOn)type.GetConstructor(Type.EmptyTypes).Invoke(null);
                // Each add-on's ElementButtons element is appended to jsStandardPanel in file
                // enumeration order.
                this.jsStandardPanel.Children.Add(addOn.ElementButtons);
            }

        }

        private void CreateTemplateMenu()
        {
            // With zero templates nothing is added, and since the container is built only once,
            // templates added after the first successful call do not change the menu.
            if (Templates.TemplateContainer.Instance.Templates.Count > 0)
            {
                if (this.templateMenuContainer == null)
                {
                    this.templateMenuContainer = new MenuItem();
                    this.templateMenuContainer.Header = Animator.Properties.Resources.Vorlagen;

                    this.templateMenuContainer.Style = (System.Windows.Style)this.FindResource("MenuItemStyle");
                    // Appended after the existing top-level items, so the Templates menu appears
                    // last in mainMenu.
                    this.mainMenu.Items.Add(this.templateMenuContainer);

                    MenuItem miChooseTemplate = new MenuItem();
                    miChooseTemplate.Header = Animator.Properties.Resources.ChooseTemplateMenu;
                    miChooseTemplate.Style = (System.Windows.Style)this.FindResource("MenuItemStyle");
                    miChooseTemplate.Click += new RoutedEventHandler(chooser_Click);
                    this.templateMenuContainer.Items.Add(miChooseTemplate);

                    MenuItem miLoadTemplateSettings = new MenuItem();
                    miLoadTemplateSettings.Header = Animator.Properties.Resources.LOAD_TEMPLATE_SETTINGS;
                    miLoadTemplateSettings.Style = (System.Windows.Style)this.FindResource("MenuItemStyle");
                    miLoadTemplateSettings.Click += new RoutedEventHandler(loader_Click);
                    this.templateMenuContainer.Items.Add(miLoadTemplateSettings);


                }
            }
        }
    }
}
