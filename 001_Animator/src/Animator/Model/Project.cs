using A5Model.Properties;
using Animator.Classes;
using MonitoredUndo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;

namespace Animator.Model
{
    /// <summary> This class contains the entire document. It is serialized on save and part that is stored the user's disk. </summary>
    [Serializable]
    public class Project : ModelBase, ISupportsUndo, ISupportUndoNotification, IUndoMetadata
    {
        #region fields

        private string name;
        private bool preload;
        private int preloadAni;
        private bool showImage;
        private bool useChromeFrame;
        private bool promtChromeFrame;
        private string unsupImage;
        private bool hasBeenSavedByUser;
        private JavaScriptProject javaScriptProject;
        private string fileName;
        private string directory;
        private Rect stageRect;
        private ObservableCollection<Scene> scenes;
        private ObservableCollection<Helpline> helplines;
        private bool stageResponsive;
        private bool stageResponsiveKeepRatio;

        #endregion fields

        /// <summary>
        /// Hooks the new collections to undo before other properties are set. Preload starts true;
        /// PreloadAni stays 0, because its setter ignores an unchanged value.
        /// </summary>
        public Project()
        {
            this.Id = new Guid();
            this.Scenes = new ObservableCollection<Scene>();
            this.Helplines = new ObservableCollection<Helpline>();

            // Must run after both collections are assigned, because only the instances present at
            // this moment are subscribed.
            RegisterCollectionEvents();
            this.JavaScriptProject = new JavaScriptProject();

            this.Preload = true;
            this.PreloadAni = 0;


        }

        /// <summary>
        /// Subscribes undo tracking to the current Scenes and Helplines instances. Their setters do
        /// not resubscribe, so call this again after replacing either collection. Call it only once
        /// per instance: each call adds another handler, and every change would then be recorded
        /// twice.
        /// </summary>
        public void RegisterCollectionEvents()
        {
            this.Scenes.CollectionChanged += Scenes_CollectionChanged;
            this.Helplines.CollectionChanged += Helplines_CollectionChanged;
        }

    
        /// <summary>
        /// Records each add, remove or move on Scenes in the undo stack.
        /// </summary>
        private void Scenes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DefaultChangeFactory.OnCollectionChanged(this, "Scenes", this.Scenes, e);
        }

        /// <summary>
        /// Records each add, remove or move on Helplines in the undo stack.
        /// </summary>
        private void Helplines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DefaultChangeFactory.OnCollectionChanged(this, "Helplines", this.Helplines, e);
        }
    
        /// <summary>The scene for "first scene", used when the slide button was clicked.</summary>
         public Scene FirstSceneDummy { get; set; }

        /// <summary>The scene for "last scene", used when the slide button was clicked.</summary>
        public Scene LastSceneDummy { get; set; }

        /// <summary>The scene for "next scene", used when the slide button was clicked.</summary>
        public Scene NextSceneDummy { get; set; }

        /// <summary>The scene for "previous scene", used when the slide button was clicked.</summary>
        public Scene PrevSceneDummy { get; set; }

        /// <summary>The id of the actual scene, for the passed dummy scene id.</summary>
        public string GetSceneIdExForDummySceneIdEx(Scene currentScene, string dummySceneIdEx)
        {
            // Maps a dummy scene to a real one by its negative PageNo: -4 first, -3 last, -2 next,
            // -1 previous. An unknown id, or a found scene with PageNo 0 or more, returns the
            // passed id unchanged. Any other negative PageNo yields null. First and Last throw
            // when Scenes is empty.
            Scene scene = GetSceneByIdExt(dummySceneIdEx, true);
            if (scene != null && scene.PageNo < 0)
            {
                if (scene.PageNo == -4)
                    return Scenes.First().IdExt.ToString();
                else if (scene.PageNo == -3)
                    return Scenes.Last().IdExt.ToString();
                else if (scene.PageNo == -2)
                {
                    // currentScene.PageNo is read as a 1-based position in Scenes. Next wraps
                    // around: with 3 scenes and PageNo 3 the index is 2, so Scenes[0] is returned.
                    int index = currentScene.PageNo - 1;
                    return Scenes[(index == Scenes.Count - 1) ? 0 : index + 1].IdExt.ToString();
                }
                else if (scene.PageNo == -1)
                {
                    int index = currentScene.PageNo - 1;
                    // Previous wraps the other way: PageNo 1 gives index 0, so the last scene is
                    // returned.
                    return Scenes[(index == 0) ? Scenes.Count - 1 : index - 1].IdExt.ToString();
                }
            }
            else
            {
                return dummySceneIdEx;
            }
            return null;
        }

        /// <summary> Gets or sets the name of this Project. </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // Equal values are skipped, so a no-op assignment adds no undo entry and raises no
                // notification. OnChanging runs before the field changes so the old value is
                // captured.
                if (name != value)
                {
                    DefaultChangeFactory.OnChanging(this, "Name", name, value);
                    name = value;
                    FirePropertyChanged("Name");
                    // Only the first name given while FileName is empty sets the file name; later
                    // renames keep it.
                    if (string.IsNullOrEmpty(this.FileName))
                        this.FileName = StorageHelper.CreateFileName(this.Name);
                }
            }
        }

        /// <summary> Gets the name of this Project, converted to a valid identifier. </summary>
        public string NameExt
        {
            get
            {
                // The result is used as an identifier. ASCII letters and digits are kept, German
                // umlauts and ß are spelled out, and everything else becomes an underscore.
                // Example: "Größe 2" gives "Groesse_2".
                if (string.IsNullOrEmpty(Name))
                    return "A5";

                var buffer = "";
                for (var i = 0; i < name.Length; i++)
                {
                    if (Name[i] == '\u00F6') buffer += "oe"; // ö
                    else if (Name[i] == '\u00D6') buffer += "Oe"; // Ö
                    else if (Name[i] == '\u00E4') buffer += "ae"; // ä
                    else if (Name[i] == '\u00C4') buffer += "Ae"; // Ä
                    else if (Name[i] == '\u00FC') buffer += "ue"; // ü
                    else if (Name[i] == '\u00DC') buffer += "Ue"; // Ü
                    else if (Name[i] == '\u00DF') buffer += "ss"; // ß
                    else if (char.IsLetterOrDigit(Name[i]) && Name[i] <= 127) buffer += Name[i].ToString();
                    else buffer += "_";
                }
                // buffer is non-empty here, because every character of a non-empty name adds at
                // least one character. A leading digit gets an underscore: "3D" gives "_3D".
                if (char.IsDigit(buffer[0]))  // special handling for Names starting with numbers
                    buffer = "_" + buffer;

                // Checked after the digit prefix, so a prefixed name is tested in full.
                if (HtmlHelper.Instance.IsJavascriptReservedWord(buffer)) // special handling for javascript reserved words
                    buffer = "_" + buffer;

                buffer = buffer.Replace(" ", ""); //spaces are also not accepted

                return buffer;
            }
        }

        /// <summary> Gets or sets the preload flag. </summary>
        public bool Preload
        {
            get { return preload; }
            set
            {
                if (preload != value)
                {
                    DefaultChangeFactory.OnChanging(this, "Preload", preload, value);
                    preload = value;
                    FirePropertyChanged("Preload");
                }
            }
        }

        /// <summary> Gets or sets the load-animation used during preload. </summary>
        public int PreloadAni
        {
            get { return preloadAni; }
            set
            {
                if (preloadAni != value)
                {
                    DefaultChangeFactory.OnChanging(this, "PreloadAni", preloadAni, value);
                    preloadAni = value;
                    FirePropertyChanged("PreloadAni");
                }
            }
        }

        /// <summary> Gets or sets whether to show a main image when browser does not support A5 files. </summary>
        public bool ShowImage
        {
            get { return showImage; }
            set
            {
                if (showImage != value)
                {
                    DefaultChangeFactory.OnChanging(this, "ShowImage", showImage, value);
                    showImage = value;
                    FirePropertyChanged("ShowImage");
                }
            }
        }
    
        /// <summary> Gets or sets whether Google Chrome Frame will be used for IE if available. </summary>
        public bool UseChromeFrame
        {
            get { return useChromeFrame; }
            set
            {
                if (useChromeFrame != value)
                {
                    DefaultChangeFactory.OnChanging(this, "UseChromeFrame", useChromeFrame, value);
                    useChromeFrame = value;
                    FirePropertyChanged("UseChromeFrame");
                }
            }
        }
    
        /// <summary> Gets or sets whether the user will be prompted for Google Chrome Frame. </summary>
        public bool PromtChromeFrame
        {
            get { return promtChromeFrame; }
            set
            {
                if (promtChromeFrame != value)
                {
                    DefaultChangeFactory.OnChanging(this, "PromtChromeFrame", promtChromeFrame, value);
                    promtChromeFrame = value;
                    FirePropertyChanged("PromtChromeFrame");
                }
            }
        }
    
        /// <summary> Gets or sets the name of the image file to show when browser does not support A5 files. </summary>
        public string UnsupImage
        {
            get { return unsupImage; }
            set
            {
                if (unsupImage != value)
                {
                    DefaultChangeFactory.OnChanging(this, "UnsupImage", unsupImage, value);
                    unsupImage = value;
                    FirePropertyChanged("UnsupImage");
                    // Raised too, because UnsupImageSource is computed from this value and has no
                    // setter of its own.
                    FirePropertyChanged("UnsupImageSource");
                }
            }
        }

        /// <summary> Gets the Uri of the image to show when browser does not support A5 files. </summary>
        public Uri UnsupImageSource
        {
            get
            {
                // Null for an empty or null name and for a file missing from the media directory,
                // so bindings show no image instead of a broken one.
                if ((unsupImage ?? "") == "")
                    return null;
                var mediaDir = StorageHelper.Instance.GetProjectMediaDir(this);
                var imgPath = System.IO.Path.Combine(mediaDir, unsupImage);
                if (!System.IO.File.Exists(imgPath))
                    return null;
                return new Uri(imgPath);
            }
        }

        /// <summary> Gets or sets whether the user has clicked save in his life. </summary>
        public bool HasBeenSavedByUser
        {
            get { return hasBeenSavedByUser; }
            set
            {
                if (hasBeenSavedByUser != value)
                {
                    DefaultChangeFactory.OnChanging(this, "HasBeenSavedByUser", hasBeenSavedByUser, value);
                    hasBeenSavedByUser = value;
                    FirePropertyChanged("HasBeenSavedByUser");
                }
            }
        }

        /// <summary> Gets or sets a part of the project only serialized for JavaScript (as original part of the model). </summary>
        public JavaScriptProject JavaScriptProject
        {
            get { return javaScriptProject; }
            set
            {
                if (javaScriptProject != value)
                {
                    DefaultChangeFactory.OnChanging(this, "JavaScriptProject", javaScriptProject, value);
                    javaScriptProject = value;
                    FirePropertyChanged("JavaScriptProject");
                }
            }
        }

        /// <summary> Gets or sets the filename that this project will be saved to. </summary>
        public string FileName
        {
            get { return fileName; }
            set
            {
                if (fileName != value)
                {
                    DefaultChangeFactory.OnChanging(this, "FileName", fileName, value);
                    fileName = value;
                    FirePropertyChanged("FileName");
                }
            }
        }

        /// <summary> Gets the filename that this project will be saved to, without file extension. </summary>
        public string BaseFileName
        {
            get
            {
                return System.IO.Path.GetFileNameWithoutExtension(FileName);
            }
        }

        /// <summary> Gets or sets the directory that this project will be saved to. </summary>
        public string Directory
        {
            get { return directory; }
            set
            {
                if (directory != value)
                {
                    DefaultChangeFactory.OnChanging(this, "Directory", directory, value);
                    directory = value;
                    FirePropertyChanged("Directory");
                }
            }
        }

        /// <summary> Gets or sets the rect of the stage, only for drawing. </summary>
        public Rect StageRect
        {
            get { return stageRect; }
            set
            {
                if (stageRect != value)
                {
                    DefaultChangeFactory.OnChanging(this, "StageRect", stageRect, value);
                    stageRect = value;
                    FirePropertyChanged("StageRect");
                }
            }
        }

        /// <summary> Gets or sets the scenes of this Project. </summary>
        public ObservableCollection<Scene> Scenes
        {
            get
            {
              
                return scenes;
            }
            set
            {
                // Replacing the collection is not recorded for undo and does not move the
                // CollectionChanged handler to the new instance; see RegisterCollectionEvents.
                if (scenes != value)
                {
                    scenes = value;
                    FirePropertyChanged("Scenes");
                }
            }
        }

        /// <summary> Gets or sets the helplines of this Project. </summary>
        public ObservableCollection<Helpline> Helplines
        {
            get
            {
                return helplines;
            }
            set
            {
                // Same as Scenes: no undo entry, and the handler stays on the old collection.
                if (helplines != value)
                {
                    helplines = value;
                    FirePropertyChanged("Helplines");
                }
            }
        }

        #region Undo

        /// <summary>
        /// Every Project returns the same undo root, so all of them record into one undo stack.
        /// </summary>
        public object GetUndoRoot()
        {
            return MyUndoRoot.Instance;
        }

        public void RedoHappened(Change change)
        {
        }

        public void UndoHappened(Change change)
        {
        }

        /// <summary>
        /// Every collection and property change is accepted for undo.
        /// </summary>
        public bool CanUndoCollectionChange(string propertyName, object collection, NotifyCollectionChangedEventArgs args)
        {
            return true;
        }

        public bool CanUndoProperty(string propertyName, object oldValue, object newValue)
        {
            return true;
        }

        #endregion

        /// <summary> Gets the scinge with the given id, or Null of there is no such Scene. </summary>
        public Scene GetSceneByIdExt(string idExt, bool searchInDummies)
        {
            // Scenes with a null IdExt are skipped. With searchInDummies the four dummy scenes
            // (first, last, next, previous) are searched after the real ones. The first match
            // wins, and null is returned when there is none.
            foreach (Scene scene in searchInDummies ? this.Scenes.Concat(new[] { FirstSceneDummy, LastSceneDummy, NextSceneDummy, PrevSceneDummy }) : this.Scenes)
            {
                if (scene?.IdExt != null && scene.IdExt.Equals(idExt))
                {
                    return scene;
                }
            }
            return null;
        }

        /// <summary> Adds a resource file to this project. The meadia dir is managed by the application, source paths must be provided as a param. 
        /// Relative paths are used throughout this app, so the return value is a relative path only.  </summary>
        public string AddResource(ProjectResource.Resourcetypes type, string sourcePath)
        {
            // The stored file name is lowercased, and only that name is returned, never a path.
            var fileName = System.IO.Path.GetFileName(sourcePath);
            var targetPath = System.IO.Path.Combine(StorageHelper.Instance.GetProjectMediaDir(this), fileName).ToLower();

            // When ArePathsEqual returns true nothing is copied, and the lowercased source file
            // name is returned.
            if (!StorageHelper.ArePathsEqual(sourcePath, targetPath))
            {
                // File with same name and same content already exists
                if (StorageHelper.AreFileContentEqual(sourcePath, targetPath))
                    return fileName.ToLower();

                // File with same name and different content already exists (check for available new name)
                int i = 1;
                // Each pass appends the counter to the original name, so clashes give
                // "logo1.png", then "logo2.png".
                var newFilename = System.IO.Path.GetFileNameWithoutExtension(targetPath);
                var newFileExtension = System.IO.Path.GetExtension(targetPath);
                while (System.IO.File.Exists(targetPath))
                {
                    targetPath = System.IO.Path.Combine(StorageHelper.Instance.GetProjectMediaDir(this), newFilename + i + newFileExtension).ToLower();
                    fileName = System.IO.Path.GetFileName(targetPath);
                    i++;
                }

                // Copy file
                File.Copy(sourcePath, targetPath, true);
            }


            return fileName.ToLower();
        }

        /// <summary> Removes a resource file from this project, returns false if not possible (e.g. still in use). </summary>
        public bool RemoveResource(ProjectResource.Resourcetypes type, string filename)
        {
            // Returns false for a null or empty name, for a file still referenced, and for a file
            // missing on disk.
            if (string.IsNullOrEmpty(filename))
                return false;
            var imageProp = AnimatableProperties.Instance.GetPropertyByName("BackgroundImagePath");
       
            // check whether it is used in RAM (might not yet be synced to disk)
            foreach (var scene in scenes)
            {
                // Comparisons are exact and case-sensitive, so a reference that differs only in
                // case does not keep the file.
                if (scene.BackgroundImagePath == filename)
                    return false;
                foreach (var elem in scene.Elements)
                    if (elem.BackgroundImagePath == filename)
                        return false;
                // Any keyframe of a BackgroundImagePath animation naming this file keeps it in
                // use, whether or not that frame is ever reached.
                foreach (var stb in scene.Storyboards)
                    if (stb.Animations.Where(e => e.Property == imageProp).Select(k => k.KeyFrames).Any())
                        foreach (var animationStb in stb.Animations.Where(e => e.Property == imageProp).Select(k => k.KeyFrames))
                            foreach (var frame in animationStb)
                                if ((frame.KeyValue?.ToString() ?? "") == filename)
                                    return false;
            }
            // Find filepath
            var filepath = System.IO.Path.Combine(StorageHelper.Instance.GetProjectMediaDir(this), filename);
            // Checked after the usage scan, so a missing file reports false instead of throwing on
            // delete.
            if (!File.Exists(filepath))
                return false;
            // Delete file
            File.Delete(filepath);
            return true;


        }



        /// <summary> Gets the maximum width or height of an image with the given full path, 
        ///  this is bases on scale animations or custom size, otherwise Empty is returned. </summary>
        public Size FindMaxImageSize(string fullPath)
        {
            // Only the file name is matched, so images with the same name in different folders are
            // counted together. Width and height start at 10, so a found image is never reported
            // smaller than 10 by 10.
            var found = false;
            var handledElements = new HashSet<Element>();
            var w = 10;
            var h = 10;
            var imageProp = AnimatableProperties.Instance.GetPropertyByName("BackgroundImagePath");
            var imageWidth = AnimatableProperties.Instance.GetPropertyByName("Width");
            var imageHeight = AnimatableProperties.Instance.GetPropertyByName("Height");
            var fileName = System.IO.Path.GetFileName(fullPath);

            // First pass: collects the elements that show this image, through an image keyframe or
            // a static background, and takes the static sizes of the latter.
            foreach (var scene in Scenes)
            {
                foreach (var stb in scene.Storyboards)
                {
                    foreach (var animation in stb.Animations)
                    {
                        if (handledElements.Contains(animation.Element)) // prevent using width or height that was overwritten by scale, if this element has image also
                            continue;
                        if (animation.Property == imageProp)
                        {
                            foreach (var frame in animation.KeyFrames)
                            {
                                if ((frame.KeyValue?.ToString() ?? "") == fileName)
                                {
                                    found = true;
                                    handledElements.Add(animation.Element);
                                    break;
                                }
                            }
                        }
                    }
                }
                foreach (var elem in scene.Elements)
                {
                    if (elem.BackgroundImagePath == fileName)
                    {
                        found = true;
                        if (elem.Width > w)
                            w = (int)Math.Round(elem.Width, 0);
                        if (elem.Height > h)
                            h = (int)Math.Round(elem.Height, 0);
                        if (!handledElements.Contains(elem))
                            handledElements.Add(elem);
                    }
                }
            }

            // Second pass: for each element found above, width and height keyframes count only
            // when the image shown at that keyframe time is this file. Example: width frames 200
            // and 350.4 while the image is shown give w = 350.
            foreach (var scene in Scenes)
            {
                foreach (var stb in scene.Storyboards)
                {
                    foreach (var animation in stb.Animations)
                    {
                        if (!handledElements.Contains(animation.Element))
                            continue;
                        else if (animation.Property == imageWidth)
                        {
                            foreach (var frame in animation.KeyFrames)
                            {
                                // The result is unboxed as double, so GetPropertyValue must return
                                // a boxed double for Width and Height, or this cast throws.
                                var ww = (double)stb.GetPropertyValue(frame.KeyTime, animation.Element, imageWidth);
                                var imgname = stb.GetPropertyValue(frame.KeyTime, animation.Element, imageProp)?.ToString() ?? "";
                                if (ww > w && imgname == fileName)
                                    w = (int)Math.Round(ww, 0);
                            }
                        }
                        else if (animation.Property == imageHeight)
                        {
                            foreach (var frame in animation.KeyFrames)
                            {
                                var hh = (double)stb.GetPropertyValue(frame.KeyTime, animation.Element, imageHeight);
                                var imgname = stb.GetPropertyValue(frame.KeyTime, animation.Element, imageProp)?.ToString() ?? "";
                                if (hh > h && imgname == fileName)
                                    h = (int)Math.Round(hh, 0);
                            }
                        }
                    }
                }
            }
            // Size.Empty has negative-infinity dimensions, so callers must test IsEmpty rather
            // than read Width or Height.
            if (found)
                return new Size(w, h);
            else
                return Size.Empty;
        }


        /// <summary> Flag only needed when loading an old (2.0.1) project, after load it is cleared. </summary>
        public bool EditedWithPro { get; set; }

        /// <summary> Responsive (or fixed) the project. </summary>
        public bool StageResponsive
        {
            get { return this.stageResponsive; }
            set { this.SetProperty(ref this.stageResponsive, value); }
        }

        /// <summary> Keep the ratio of the stage. </summary>
        public bool StageResponsiveKeepRatio 
        { 
            get { return this.stageResponsiveKeepRatio; }
            set { this.SetProperty(ref this.stageResponsiveKeepRatio, value); }
        }

        /// <summary> Get all the element with the given type. </summary>
        public List<Element> GetAllElementsByType(Type type)
        {
            var result = new List<Element>();
            foreach (var scene in this.Scenes)
            {
                foreach (var element in scene.Elements)
                {
                    // Exact type match, so elements of derived types are left out. Results follow
                    // scene order, then element order.
                    if (element.GetType() == type)
                        result.Add(element);
                }
            }
            return result;
        }
    }

 


}
