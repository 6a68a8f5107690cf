/*
 * Holds one page of an animation: its elements, storyboards, timed events, background settings and
 * five event hooks (scene load, animation finished, key down, key press, key up). Each hook has an
 * event type, a parameter, a transition and a transition duration. Most setters report the old and
 * new value to MonitoredUndo's DefaultChangeFactory before storing it, and the three collections
 * forward their change notifications the same way, so edits are recorded under the object returned
 * by GetUndoRoot. A new scene is set up by the constructor, while a deserialized one has to pass
 * through DoAfterLoad, which re-subscribes the collection handlers and rebinds transitions and
 * scene references. Clone makes a reflection-based shallow copy with a new Id, and DeepClone
 * builds on it by also copying the elements, the group parent links and the storyboards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using MonitoredUndo;
using A5Model.Properties;

namespace Animator.Model
{
    /// <summary>
    /// Wrapper for an animation
    /// </summary>
    [Serializable()]
    public class Scene : ModelBase, ISupportsUndo, ISupportUndoNotification, IUndoMetadata, ICloneable
    {
        #region Constructor

        /// <summary>
        /// Standard ctor
        /// </summary>
        public Scene()
        {
            // The Id is new for each instance; CreateClone assigns yet another one after copying
            // properties, so a copy does not keep its source's Id.
            Id = Guid.NewGuid();
            InitDefaults();
            // The three collections have to be assigned before RegisterCollectionEvents runs,
            // because subscribing dereferences each of them.
            Elements = new ObservableCollection<Element>();
            Storyboards = new ObservableCollection<Storyboard>();
            TimeableEvents = new ObservableCollection<TimeableEvent>();
            RegisterCollectionEvents();
        }

        private void InitDefaults()
        {
            // Written to the field rather than through BackgroundColor, so setting the default
            // does not pass through the change factory.
            backgroundColor = "#ffffff";

            // These go through the setters, which return early when the value already equals the
            // field, so they only reach the change factory when None differs from the enum's
            // default value.
            OnAnimationFinished = EventTypes.None;
            OnKeyDown = EventTypes.None;
            OnKeyPress = EventTypes.None;
            OnKeyUp = EventTypes.None;
            OnSceneLoad = EventTypes.None;
        }

        #endregion

        /// <summary>
        /// Each call adds one more subscription per collection, so calling it twice on the same
        /// collections forwards every change twice. The constructor calls it once, and DoAfterLoad
        /// calls it for a loaded scene. Assigning a new collection through Elements, Storyboards or
        /// TimeableEvents does not subscribe it, so this method has to run again before that
        /// collection's changes are recorded.
        /// </summary>
        public void RegisterCollectionEvents()
        {
            Elements.CollectionChanged += Elements_CollectionChanged;
            Storyboards.CollectionChanged += Storyboards_CollectionChanged;
            TimeableEvents.CollectionChanged += TimeableEvents_CollectionChanged;
        }

        /// <summary>
        /// Prepares a scene read from storage; deserializing a [Serializable] class does not run
        /// the constructor, so no handlers are subscribed yet. Project must already be set when any
        /// of the five event types is LoadScene, because the parameter mapping calls through it.
        /// All assignments below use the setters, so each one that changes a value raises
        /// PropertyChanged and is reported to the change factory like an ordinary edit.
        /// </summary>
        public void DoAfterLoad()
        {
            // older versions
            if (TimeableEvents == null)
                TimeableEvents = new ObservableCollection<TimeableEvent>();
            // Runs after the null check so that it subscribes the collection that will actually be
            // used.
            RegisterCollectionEvents();

            // Each stored transition is swapped for the object that TransitionCollection.Instance
            // returns for the same DisplayName, so the scene refers to that object and not to the
            // separate one produced by deserialization; a null transition stays null.
            if (OnAnimationFinishedTransition != null) OnAnimationFinishedTransition = TransitionCollection.Instance.GetTransitionByDisplayName(OnAnimationFinishedTransition.DisplayName);
            if (OnKeyDownTransition != null) OnKeyDownTransition = TransitionCollection.Instance.GetTransitionByDisplayName(OnKeyDownTransition.DisplayName);
            if (OnKeyPressTransition != null) OnKeyPressTransition = TransitionCollection.Instance.GetTransitionByDisplayName(OnKeyPressTransition.DisplayName);
            if (OnKeyUpTransition != null) OnKeyUpTransition = TransitionCollection.Instance.GetTransitionByDisplayName(OnKeyUpTransition.DisplayName);
            if (OnSceneLoadTransition != null) OnSceneLoadTransition = TransitionCollection.Instance.GetTransitionByDisplayName(OnSceneLoadTransition.DisplayName);

            // A null or empty name becomes the page number as text: PageNo 3 gives SceneName "3",
            // and from then on AutoName returns "3" instead of "Scene #3".
            if ((SceneName ?? "") == "")
                SceneName = PageNo.ToString() ?? "";

            // The parameter is passed to the project's GetSceneIdExForDummySceneIdEx and replaced
            // by its result only for hooks whose type is LoadScene; parameters of other event
            // types are left as loaded.
            if (OnAnimationFinished == EventTypes.LoadScene) OnAnimationFinishedParam = Project.GetSceneIdExForDummySceneIdEx(this, OnAnimationFinishedParam);
            if (OnKeyDown == EventTypes.LoadScene) OnKeyDownParam = Project.GetSceneIdExForDummySceneIdEx(this, OnKeyDownParam);
            if (OnKeyPress == EventTypes.LoadScene) OnKeyPressParam = Project.GetSceneIdExForDummySceneIdEx(this, OnKeyPressParam);
            if (OnKeyUp == EventTypes.LoadScene) OnKeyUpParam = Project.GetSceneIdExForDummySceneIdEx(this, OnKeyUpParam);
            if (OnSceneLoad == EventTypes.LoadScene) OnSceneLoadParam = Project.GetSceneIdExForDummySceneIdEx(this, OnSceneLoadParam);
        }

        #region Collection Events
        /// <summary>
        /// The property name is passed as a string literal, so renaming a collection property also
        /// means changing the string in its handler.
        /// </summary>
        void Storyboards_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DefaultChangeFactory.OnCollectionChanged(this, "Storyboards", Storyboards, e);
        }

        void Elements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DefaultChangeFactory.OnCollectionChanged(this, "Elements", Elements, e);
        }
        void TimeableEvents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DefaultChangeFactory.OnCollectionChanged(this, "TimeableEvents", TimeableEvents, e);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Back-reference to the owning project; its setter does not call the change factory, so
        /// assigning it is never recorded for undo.
        /// </summary>
        Project project;

        /// <summary>
        /// Project containing this scene
        /// </summary>
        public Project Project
        {
            get { return project; }
            set
            {
                if (project == value) return;
                project = value;
                FirePropertyChanged("Project");
            }
        }

        int pageNo;

        /// <summary>
        /// Page number of this slide
        /// </summary>
        public int PageNo
        {
            get { return pageNo; }
            set
            {
                if (pageNo == value) return;
                // The change is reported with both values before the field is overwritten, and
                // only when the value differs, so assigning the current value records nothing; the
                // other undoable setters follow the same order.
                DefaultChangeFactory.OnChanging(this, "PageNo", pageNo, value);
                pageNo = value;
                FirePropertyChanged("PageNo");
                // AutoName is derived from PageNo and SceneName, so both setters announce it as
                // well.
                FirePropertyChanged("AutoName");
            }
        }

        string sceneName;
        /// <summary>
        /// Displayed name of this scene
        /// </summary>
        public string SceneName
        {
            get { return sceneName; }
            set
            {
                if (sceneName == value) return;
                DefaultChangeFactory.OnChanging(this, "SceneName", sceneName, value);
                sceneName = value;
                FirePropertyChanged("SceneName");
                FirePropertyChanged("AutoName");
            }
        }

        /// <summary>
        /// Returns at all times a valid scene name
        /// </summary>
        public string AutoName
        {
            get
            {
                // Example: SceneName null or "" with PageNo 4 gives "Scene #4"; SceneName "Intro"
                // gives "Intro" whatever the page number is.
                if (string.IsNullOrEmpty(SceneName))
                    return "Scene #" + PageNo.ToString();
                else
                    return SceneName;
            }
        }

        bool autoStart;
        /// <summary>
        /// Start automatically (after loading)?
        /// </summary>
        public bool AutoStart
        {
            get { return autoStart; }
            set
            {
                if (autoStart == value) return;
                DefaultChangeFactory.OnChanging(this, "AutoStart", autoStart, value);
                autoStart = value;
                FirePropertyChanged("AutoStart");
            }
        }

        private string backgroundColor;
        /// <summary>
        /// Scene background color
        /// </summary>
        public string BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                // Strings are compared by value, so setting an equal string does not reach the
                // change factory or raise PropertyChanged.
                if (backgroundColor == value) return;
                DefaultChangeFactory.OnChanging(this, "BackgroundColor", backgroundColor, value);
                backgroundColor = value;
                FirePropertyChanged("BackgroundColor");
            }
        }

        private bool backgroundTransparent;
        public bool BackgroundTransparent
        {
            get { return backgroundTransparent; }
            set
            {
                if (backgroundTransparent == value) return;
                DefaultChangeFactory.OnChanging(this, "BackgroundTransparent", backgroundTransparent, value);
                backgroundTransparent = value;
                FirePropertyChanged("BackgroundTransparent");
            }
        }

        private string backgroundImagePath;
        /// <summary>
        /// Scene background image (if any)
        /// </summary>
        public string BackgroundImagePath
        {
            get { return backgroundImagePath; }
            set
            {
                if (backgroundImagePath == value) return;
                DefaultChangeFactory.OnChanging(this, "BackgroundImagePath", backgroundImagePath, value);
                backgroundImagePath = value;
                FirePropertyChanged("BackgroundImagePath");
            }
        }

        /// <summary>
        /// Marked NonSerialized, so a loaded scene has no preview until one is assigned; its setter
        /// skips the change factory, so preview updates are not undoable.
        /// </summary>
        [NonSerialized]
        System.Windows.Media.Imaging.BitmapSource previewImage;
        /// <summary>
        /// Preview of this scene
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource PreviewImage
        {
            get { return previewImage; }
            set
            {
                if (previewImage == value) return;
                previewImage = value;
                FirePropertyChanged("PreviewImage");
                // HasImage is computed from PreviewImage, so it is announced together with it.
                FirePropertyChanged("HasImage");
            }
        }

        /// <summary>
        /// True exactly when a preview is set; derived and read-only, so the reflection copy in
        /// CreateClone skips it.
        /// </summary>
        public bool HasImage { get { return PreviewImage != null; } }

        /// <summary>
        /// Collection of elements
        /// </summary>
        ObservableCollection<Element> elements;
        public ObservableCollection<Element> Elements
        {
            get { return elements; }
            set
            {
                // Replacing the collection only raises PropertyChanged; it records no undo change
                // and does not subscribe Elements_CollectionChanged on the new collection.
                if (elements == value) return;
                elements = value;
                FirePropertyChanged("Elements");
            }
        }

        ObservableCollection<Storyboard> storyboards;
        /// <summary>
        /// Collection of Storyboards
        /// </summary>
        public ObservableCollection<Storyboard> Storyboards
        {
            get { return storyboards; }
            set
            {
                // Same as Elements: the new collection is neither recorded nor subscribed until
                // RegisterCollectionEvents is called.
                if (storyboards == value) return;
                storyboards = value;
                FirePropertyChanged("Storyboards");
            }
        }

        ObservableCollection<TimeableEvent> timeableEvents;
        public ObservableCollection<TimeableEvent> TimeableEvents
        {
            get { return timeableEvents; }
            set
            {
                // Same as Elements; DoAfterLoad relies on this setter to supply a collection when
                // the loaded value is null.
                if (timeableEvents == value) return;
                timeableEvents = value;
                FirePropertyChanged("TimeableEvents");
            }
        }

        /// <summary>
        /// Find main storyboard
        /// </summary>
        public Storyboard FindMainStoryboard()
        {
            // Linear scan returning the first storyboard flagged IsMainStoryboard; if several are
            // flagged, the earliest in collection order wins, and null is returned when none is
            // flagged.
            foreach (var s in Storyboards)
            {
                if (s.IsMainStoryboard) return s;
            }
            return null;
        }
        #endregion

        #region OnEvents
        EventTypes onSceneLoad;
        /// <summary>
        /// Event to occur under certain conditions
        /// </summary>
        public EventTypes OnSceneLoad
        {
            get { return onSceneLoad; }
            set
            {
                if (onSceneLoad == value) return;
                DefaultChangeFactory.OnChanging(this, "OnSceneLoad", onSceneLoad, value);
                onSceneLoad = value;
                FirePropertyChanged("OnSceneLoad");
            }
        }

        /// <summary>
        /// For a LoadScene event this string is rewritten by DoAfterLoad; for other event types it
        /// is kept as stored.
        /// </summary>
        string onSceneLoadParam;
        /// <summary>
        /// Optional Parameter (different kind according to event type)
        /// </summary>
        public string OnSceneLoadParam
        {
            get { return onSceneLoadParam; }
            set
            {
                if (onSceneLoadParam == value) return;
                DefaultChangeFactory.OnChanging(this, "OnSceneLoadParam", onSceneLoadParam, value);
                onSceneLoadParam = value;
                FirePropertyChanged("OnSceneLoadParam");
            }
        }

        /// <summary>
        /// Rebound by DisplayName in DoAfterLoad, so after loading it refers to whichever
        /// transition the shared collection returns for that name.
        /// </summary>
        Transition onSceneLoadtransition;

        /// <summary>
        /// Transition on scene change
        /// </summary>
        public Transition OnSceneLoadTransition
        {
            get { return onSceneLoadtransition; }
            set
            {
                if (onSceneLoadtransition == value) return;
                DefaultChangeFactory.OnChanging(this, "OnSceneLoadTransition", onSceneLoadtransition, value);
                onSceneLoadtransition = value;
                FirePropertyChanged("OnSceneLoadTransition");
            }
        }

        /// <summary>
        /// No range is enforced; the value starts at zero because nothing in the constructor sets
        /// it.
        /// </summary>
        int onSceneLoadTransDuration;
        /// <summary>
        /// Duration of the transition between scenes
        /// </summary>
        public int OnSceneLoadTransDuration
        {
            get { return onSceneLoadTransDuration; }
            set
            {
                if (onSceneLoadTransDuration == value) return;
                DefaultChangeFactory.OnChanging(this, "OnSceneLoadTransDuration", onSceneLoadTransDuration, value);
                onSceneLoadTransDuration = value;
                FirePropertyChanged("OnSceneLoadTransDuration");
            }
        }

        EventTypes onAnimationFinished;
        /// <summary>
        /// Event to occur under certain conditions
        /// </summary>
        public EventTypes OnAnimationFinished
        {
            get { return onAnimationFinished; }
            set
            {
                if (onAnimationFinished == value) return;
                DefaultChangeFactory.OnChanging(this, "OnAnimationFinished", onAnimationFinished, value);
                onAnimationFinished = value;
                FirePropertyChanged("OnAnimationFinished");
            }
        }

        string onAnimationFinishedParam;
        /// <summary>
        /// Optional Parameter (different kind according to event type)
        /// </summary>
        public string OnAnimationFinishedParam
        {
            get { return onAnimationFinishedParam; }
            set
            {
                if (onAnimationFinishedParam == value) return;
                DefaultChangeFactory.OnChanging(this, "OnAnimationFinishedParam", onAnimationFinishedParam, value);
                onAnimationFinishedParam = value;
                FirePropertyChanged("OnAnimationFinishedParam");
            }
        }

        Transition onAnimationFinishedtransition;

        /// <summary>
        /// Transition on scene change
        /// </summary>
        public Transition OnAnimationFinishedTransition
        {
            get { return onAnimationFinishedtransition; }
            set
            {
                if (onAnimationFinishedtransition == value) return;
                DefaultChangeFactory.OnChanging(this, "OnAnimationFinishedTransition", onAnimationFinishedtransition, value);
                onAnimationFinishedtransition = value;
                FirePropertyChanged("OnAnimationFinishedTransition");
            }
        }

        int onAnimationFinishedTransDuration;
        /// <summary>
        /// Duration of the transition between scenes
        /// </summary>
        public int OnAnimationFinishedTransDuration
        {
            get { return onAnimationFinishedTransDuration; }
            set
            {
                if (onAnimationFinishedTransDuration == value) return;
                DefaultChangeFactory.OnChanging(this, "OnAnimationFinishedTransDuration", onAnimationFinishedTransDuration, value);
                onAnimationFinishedTransDuration = value;
                FirePropertyChanged("OnAnimationFinishedTransDuration");
            }
        }

        EventTypes onKeyDown;
        /// <summary>
        /// Event to occur under certain conditions
        /// </summary>
        public EventTypes OnKeyDown
        {
            get { return onKeyDown; }
            set
            {
                if (onKeyDown == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyDown", onKeyDown, value);
                onKeyDown = value;
                FirePropertyChanged("OnKeyDown");
            }
        }

        string onKeyDownParam;
        /// <summary>
        /// Optional Parameter (different kind according to event type)
        /// </summary>
        public string OnKeyDownParam
        {
            get { return onKeyDownParam; }
            set
            {
                if (onKeyDownParam == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyDownParam", onKeyDownParam, value);
                onKeyDownParam = value;
                FirePropertyChanged("OnKeyDownParam");
            }
        }

        Transition onKeyDowntransition;

        /// <summary>
        /// Transition on scene change
        /// </summary>
        public Transition OnKeyDownTransition
        {
            get { return onKeyDowntransition; }
            set
            {
                if (onKeyDowntransition == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyDownTransition", onKeyDowntransition, value);
                onKeyDowntransition = value;
                FirePropertyChanged("OnKeyDownTransition");
            }
        }

        int onKeyDownTransDuration;
        /// <summary>
        /// Duration of the transition between scenes
        /// </summary>
        public int OnKeyDownTransDuration
        {
            get { return onKeyDownTransDuration; }
            set
            {
                if (onKeyDownTransDuration == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyDownTransDuration", onKeyDownTransDuration, value);
                onKeyDownTransDuration = value;
                FirePropertyChanged("OnKeyDownTransDuration");
            }
        }

        EventTypes onKeyPress;
        /// <summary>
        /// Event to occur under certain conditions
        /// </summary>
        public EventTypes OnKeyPress
        {
            get { return onKeyPress; }
            set
            {
                if (onKeyPress == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyPress", onKeyPress, value);
                onKeyPress = value;
                FirePropertyChanged("OnKeyPress");
            }
        }

        string onKeyPressParam;
        /// <summary>
        /// Optional Parameter (different kind according to event type)
        /// </summary>
        public string OnKeyPressParam
        {
            get { return onKeyPressParam; }
            set
            {
                if (onKeyPressParam == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyPressParam", onKeyPressParam, value);
                onKeyPressParam = value;
                FirePropertyChanged("OnKeyPressParam");
            }
        }

        Transition onKeyPresstransition;

        /// <summary>
        /// Transition on scene change
        /// </summary>
        public Transition OnKeyPressTransition
        {
            get { return onKeyPresstransition; }
            set
            {
                if (onKeyPresstransition == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyPressTransition", onKeyPresstransition, value);
                onKeyPresstransition = value;
                FirePropertyChanged("OnKeyPressTransition");
            }
        }

        int onKeyPressTransDuration;
        /// <summary>
        /// Duration of the transition between scenes
        /// </summary>
        public int OnKeyPressTransDuration
        {
            get { return onKeyPressTransDuration; }
            set
            {
                if (onKeyPressTransDuration == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyPressTransDuration", onKeyPressTransDuration, value);
                onKeyPressTransDuration = value;
                FirePropertyChanged("OnKeyPressTransDuration");
            }
        }

        EventTypes onKeyUp;
        /// <summary>
        /// Event to occur under certain conditions
        /// </summary>
        public EventTypes OnKeyUp
        {
            get { return onKeyUp; }
            set
            {
                if (onKeyUp == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyUp", onKeyUp, value);
                onKeyUp = value;
                FirePropertyChanged("OnKeyUp");
            }
        }

        string onKeyUpParam;
        /// <summary>
        /// Optional Parameter (different kind according to event type)
        /// </summary>
        public string OnKeyUpParam
        {
            get { return onKeyUpParam; }
            set
            {
                if (onKeyUpParam == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyUpParam", onKeyUpParam, value);
                onKeyUpParam = value;
                FirePropertyChanged("OnKeyUpParam");
            }
        }

        Transition onKeyUptransition;

        /// <summary>
        /// Transition on scene change
        /// </summary>
        public Transition OnKeyUpTransition
        {
            get { return onKeyUptransition; }
            set
            {
                if (onKeyUptransition == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyUpTransition", onKeyUptransition, value);
                onKeyUptransition = value;
                FirePropertyChanged("OnKeyUpTransition");
            }
        }

        int onKeyUpTransDuration;
        /// <summary>
        /// Duration of the transition between scenes
        /// </summary>
        public int OnKeyUpTransDuration
        {
            get { return onKeyUpTransDuration; }
            set
            {
                if (onKeyUpTransDuration == value) return;
                DefaultChangeFactory.OnChanging(this, "OnKeyUpTransDuration", onKeyUpTransDuration, value);
                onKeyUpTransDuration = value;
                FirePropertyChanged("OnKeyUpTransDuration");
            }
        }

        #endregion

        #region ISupportsUndo Members
        /// <summary>
        /// Get the top most undo instance
        /// </summary>
        public object GetUndoRoot()
        {
            // Every scene returns MyUndoRoot.Instance; MonitoredUndo uses the returned object as
            // the key of the undo root that receives the changes reported by this scene's setters
            // and collection handlers.
            return MyUndoRoot.Instance;
        }


        /// <summary>
        /// Handle changes of the object
        /// </summary>
        public void RedoHappened(Change change)
        {
        }

        /// <summary>
        /// Handle changes of the object
        /// </summary>
        public void UndoHappened(Change change)
        {
        }

        /// <summary>
        /// Is collection change allowed?
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="collection"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool CanUndoCollectionChange(string propertyName, object collection, NotifyCollectionChangedEventArgs args)
        {
            // Returns true, so every collection change forwarded by the three handlers is accepted
            // into the undo history.
            return true;
        }

        /// <summary>
        /// Is property change allowed?
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public bool CanUndoProperty(string propertyName, object oldValue, object newValue)
        {
            // Likewise every property change reported by a setter is accepted, including the
            // reassignments made in DoAfterLoad.
            return true;
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            // Built from the page number only and ignores SceneName; AutoName is the member that
            // prefers the scene name.
            return "Szene #" + PageNo.ToString();
        }

        /// <summary>
        /// Linear search using ordinal string equality; returns the first storyboard whose IdExt
        /// matches, or null when none does. A null idExt matches a storyboard whose IdExt is also
        /// null.
        /// </summary>
        public Storyboard GetStoryboardForIdExt(string idExt)
        {
            foreach (Storyboard s in Storyboards)
            {
                if (s.IdExt == idExt)
                    return s;
            }

            return null;
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Shallow: the result shares the Elements, Storyboards and TimeableEvents collections and
        /// other reference values with the source; DeepClone gives independent element and
        /// storyboard contents.
        /// </summary>
        public virtual object Clone()
        {
            Scene clone = CreateClone(this);
            return clone;
        }

        protected Scene CreateClone(Scene source)
        {
            // The type is resolved from the source's runtime full name in the executing assembly,
            // so a subclass is recreated as that subclass; the type needs a public parameterless
            // constructor for the Invoke below.
            Type type = Assembly.GetExecutingAssembly().GetType(source.GetType().FullName);

            // The constructor gives the clone default values, empty subscribed collections and its
            // own Id, all of which the copy loop may then overwrite.
            Scene clone = (Scene)type.GetConstructor(Type.EmptyTypes).Invoke(null);

            // Each public writable property is copied by assignment, so reference values such as
            // the collections, Project, transitions and PreviewImage end up shared. Setters that
            // report to the change factory do so on the clone. Read-only members such as AutoName
            // and HasImage are skipped and follow from the copied values.
            foreach (PropertyInfo pi in clone.GetType().GetProperties())
            {
                if (pi.CanWrite)
                {
                    pi.SetValue(clone, pi.GetValue(source, null), null);
                }
            }
            // Assigned after the loop so that any Id copied from the source is replaced and the
            // clone has its own identity.
            clone.Id = Guid.NewGuid();

            return clone;
        }
        #endregion

        #region Deep Clone

        /// <summary>
        /// Copy Scene
        /// </summary>
        public Scene DeepClone()
        {
            // Starts from the shallow copy, then replaces Elements, Storyboards and TimeableEvents
            // with new collections. TimeableEvents gets a new collection holding the same events. The new
            // collections are assigned through setters and are not hooked for undo here.
            Scene clone = this.CreateClone(this);
            clone.TimeableEvents = new ObservableCollection<TimeableEvent>(this.TimeableEvents);

            // A new collection replaces the one that the shallow copy shares with the source.
            clone.Elements = new ObservableCollection<Element>();
            // Maps each source element to its clone; each storyboard's DeepClone receives it below
            // to point at the cloned elements.
            Dictionary<Element, Element> elMapping = new Dictionary<Element, Element>();

            // Old-to-new Ids are recorded for group elements only, because the ParentId remapping
            // below looks parents up in this map.
            Dictionary<Guid, Guid> idMapping = new Dictionary<Guid, Guid>();
            foreach (Element el in this.Elements)
            {
                Element elClone = (Element)el.Clone();
                // Example: a group with Id A whose clone has Id B adds the entry A to B.
                if (elClone is ElementGroup)
                    idMapping.Add(el.Id, elClone.Id);
                clone.Elements.Add(elClone);
                elMapping.Add(el, elClone);
            }

            // correct group element parent relations with new ids
            foreach (Element el in clone.Elements)
            {
                // Cloned children still carry their source ParentId; a child pointing at A is set
                // to B, the Id of the group's clone. Elements whose ParentId is Guid.Empty have no
                // parent and are left unchanged.
                if (el.ParentId != Guid.Empty)
                    el.ParentId = idMapping[el.ParentId];
            }

            // Only a non-empty name gets the prefix: "Intro" becomes Strings.CopyOf, a space and
            // "Intro". A null or empty name stays as copied, so AutoName falls back to the page
            // number.
            if ((this.SceneName ?? "") != "")
                clone.SceneName = Strings.CopyOf + " " + this.SceneName;

            // Storyboards are cloned after the elements because each receives the new scene and
            // elMapping, which by then hold every cloned element.
            clone.Storyboards = new ObservableCollection<Storyboard>();
            foreach (var cs in this.Storyboards)
            {
                Storyboard csClone = (Storyboard)cs.DeepClone(clone, elMapping);
                clone.Storyboards.Add(csClone);
            }

            // The copy keeps the source's PageNo and Project from the shallow copy, so both scenes
            // have the same page number until the caller changes it.
            return clone;
        }
        #endregion
    }
}
