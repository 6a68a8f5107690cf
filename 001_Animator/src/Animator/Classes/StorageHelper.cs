/*
 * Handles file-system access for projects. A lazily built singleton creates and exposes the
 * per-user project, wizard, template-settings and temporary directories. It saves and loads
 * projects and live-animation sets with BinaryFormatter, and derives each project's storage and
 * media folders from the project's directory and file name. Loading rebuilds runtime state that
 * the serialized graph does not carry, such as event hookups and shared property objects. Export
 * copies the runtime scripts and the media that the generated script and CSS refer to into a
 * resource folder, rewrites those references and writes the host HTML page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Animator.Model;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Animator.Classes
{
    public class StorageHelper
    {
        /// <summary>
        /// Backing field of Instance; it stays null until Instance is first read.
        /// </summary>
        private static StorageHelper instance;

        private StorageHelper()
        {
        }

        public static StorageHelper Instance
        {
            get
            {
                // The first access builds the instance and creates all four directories if they
                // are missing. The first three are in the user's Personal folder; the temporary
                // one is under GetDataDir.
                if (instance == null)
                {
                    instance = new StorageHelper();
                    instance.ProjectHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), Constants.ProgramNameCommon + " " + A5Model.Properties.Strings.Projects);
                    if (!Directory.Exists(instance.ProjectHome))
                        Directory.CreateDirectory(instance.ProjectHome);
                    instance.WizardHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), Constants.ProgramNameExact + " " + A5Model.Properties.Strings.Projects);
                    if (!Directory.Exists(instance.WizardHome))
                        Directory.CreateDirectory(instance.WizardHome);
                    instance.TemplateSettingsHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), Constants.ProgramNameExact + " " + A5Model.Properties.Strings.TemplateSettings);
                    if (!Directory.Exists(instance.TemplateSettingsHome))
                        Directory.CreateDirectory(instance.TemplateSettingsHome);
                    instance.ProjectHomeTemp = Path.Combine(GetDataDir(), "temp projects");
                    if (!Directory.Exists(instance.ProjectHomeTemp))
                        Directory.CreateDirectory(instance.ProjectHomeTemp);
                }
                return instance;
            }
        }

        public static void RecursiveDelete(DirectoryInfo baseDir)
        {
            // A missing directory is ignored. Subdirectories are removed depth-first, then the
            // base directory is deleted recursively.
            if (!baseDir.Exists)
                return;

            foreach (var dir in baseDir.EnumerateDirectories())
            {
                RecursiveDelete(dir);
            }
            baseDir.Delete(true);
        }

        public string TemplateSettingsHome { get; set; }
        public string ProjectHome { get; set; }
        public string WizardHome { get; set; }
        public string ProjectHomeTemp { get; set; }

        public void SaveProject(Project project)
        {
            // The project directory is created if needed. The extension is appended only when
            // absent, so saving twice does not double it.
            if (!Directory.Exists(project.Directory))
                Directory.CreateDirectory(project.Directory);

            if (!project.FileName.EndsWith(Constants.ProjectFileEnding))
                project.FileName += Constants.ProjectFileEnding;


            // The flag is cleared before serializing because LoadProject refuses any file where it
            // is set.
            project.EditedWithPro = false;
            // FileMode.Create overwrites an existing project file.
            Stream stream = new FileStream(Path.Combine(project.Directory, project.FileName), FileMode.Create);
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, project);
            stream.Close();
            // Called only for its side effect: it ensures the project's storage folder and its
            // media subfolder exist next to the saved file.
            GetProjectMediaDir(project);
        }

        public Project LoadProject(string filename)
        {
            Logger.LogString("Loading project from " + filename);
            FileStream fs = new FileStream(filename, FileMode.Open);
            BinaryFormatter formatter = new BinaryFormatter();
            // If the file holds another type, the cast throws. Errors from opening or reading the
            // file are not caught here.
            Project project = (Project)formatter.Deserialize(fs);
            fs.Close();
            Logger.LogString("EditedWithPro " + project.EditedWithPro.ToString());
            // A project with EditedWithPro set is logged and not loaded, and the caller receives
            // null.
            if (project.EditedWithPro)
            {

                Logger.LogString("Can't load with this version");
                return null;
            }
            else
            {
                // Directory is overwritten with the folder the file was opened from, so the
                // storage folder is found relative to the file's actual location.
                project.Directory = Path.GetDirectoryName(filename);
                // A null collection from the file is replaced by an empty one, so later code can
                // rely on it.
                if (project.Helplines == null)
                    project.Helplines = new System.Collections.ObjectModel.ObservableCollection<Model.Helpline>();
                // After deserialization the project, storyboards and animations re-register their
                // collection events, and scenes and elements run their after-load steps.
                project.RegisterCollectionEvents();
                foreach (var scene in project.Scenes)
                {
                    scene.DoAfterLoad();
                    foreach (var el in scene.Elements)
                    {
                        el.DoAfterLoad();
                    }
                    foreach (var sb in scene.Storyboards)
                    {
                        sb.RegisterCollectionEvents();
                        foreach (var anim in sb.Animations)
                        {
                            anim.RegisterCollectionEvents();
                            // Effects set their own animatable property. Every other animation has
                            // its deserialized Property replaced by the instance from
                            // AnimatableProperties.Instance with the same PropName.
                            if (anim is Model.Effect)
                            {
                                ((Model.Effect)anim).SetAnimatableProperty();
                            }
                            else
                            {
                                AnimatableProperty prop = AnimatableProperties.Instance.GetPropertyByName(anim.Property.PropName);
                                anim.Property = prop;
                            }
                        }
                    }
                }
                
                return project;
            }

        }

        public void SaveLiveAnimationSet(LiveAnimationSetCollection collection, string filename)
        {
            // A null collection writes nothing; otherwise the file is created or overwritten.
            if (collection == null)
                return;
            Stream stream = new FileStream(filename, FileMode.Create);
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, collection);
            stream.Close();
        }

        public async Task<LiveAnimationSetCollection> LoadLiveAnimationSet(string filename)
        {
            // The read runs on a thread-pool task. The result is never null: a missing file, or
            // any read or cast error (logged without a message box), yields a new empty
            // collection.
            return await Task.Factory.StartNew(() =>
            {
                LiveAnimationSetCollection lvm = null;
                if (File.Exists(filename))
                {
                    try
                    {
                        FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                        BinaryFormatter formatter = new BinaryFormatter();
                        lvm = (LiveAnimationSetCollection)formatter.Deserialize(fs);

                        fs.Close();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, false);
                    }
                }
                if (lvm == null)
                    lvm = new LiveAnimationSetCollection();
                return lvm;
            });
        }

        public static string CreateFileName(string name)
        {
            StringBuilder sb = new StringBuilder();
            // Characters invalid in file names are dropped, the result is cut to 250 characters,
            // and spaces become underscores. On Windows, My: Scene? becomes My_Scene.
            char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
            foreach (char c in name)
                if (!invalidFileNameChars.Contains(c))
                    sb.Append(c);
            string name_ = sb.ToString();
            if (name_.Length > 250)
                name_ = name_.Substring(0, 250);
            name_ = name_.Replace(" ", "_");
            return name_;
        }

        public string GetProjectStorageDir(Project project)
        {
            // The storage folder sits beside the project file and takes the file's name without
            // its extension. It is created on demand, so every caller can rely on it existing.
            string storageDir = Path.Combine(project.Directory, Path.GetFileNameWithoutExtension(project.FileName));
            if (!Directory.Exists(storageDir))
                Directory.CreateDirectory(storageDir);

            return storageDir;
        }

        public string GetProjectMediaDir(Project project)
        {
            string storageDir = GetProjectStorageDir(project);
            // Media files live in a media subfolder of the storage folder, created on demand.
            string mediaDir = Path.Combine(storageDir, "media");
            if (!Directory.Exists(mediaDir))
                Directory.CreateDirectory(mediaDir);

            return mediaDir;
        }

        public static string GetDataDir()
        {
            // A per-version folder under the local application data directory, created on each
            // call if missing. The log file and the temporary project folder live here.
            string myDocs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "talbelio\\" + Constants.ProgramNameExact + " " + Constants.MainVersionShort);
            if (!Directory.Exists(myDocs))
                Directory.CreateDirectory(myDocs);
            return myDocs;
        }
               
        public void CopyOutputFilesToProject(Project currentProject, bool insertNap)
        {
            string outDir = GetProjectStorageDir(currentProject);
            // Passing external as false also copies VideoPng into the storage folder's media
            // subfolder.
            CopyRuntimeFiles(outDir, false, insertNap);
        }

        private static void CopyRuntimeFiles(string outDir, bool external, bool insertNap)
        {
            string progDir = GetProgramDir();

            // Library files are copied into outDir as they are. The main script is read as text
            // instead, because its content is rewritten before it is written out.
            A5Model.Model.JSLibs.Jquery_3_3_1.CopyTo(outDir);
            A5Model.Model.JSLibs.SpinJS.CopyTo(outDir);
            A5Model.Model.JSLibs.JQ_Textualizer.CopyTo(outDir);
            A5Model.Model.JSLibs.WACSS.CopyTo(outDir);

            string wajs = A5Model.Model.JSLibs.WAJS.GetContent();
            string napCode = "";
            // With insertNap, the anchor markup becomes a comma-separated list of its character
            // codes, each cast to byte, with the trailing separator removed. Without it, napCode
            // stays empty.
            if (insertNap)
            {
                string linkUrl = Constants.WebSiteUrl;
                // The Japanese program culture uses a different link target.
                if (A5Model.Classes.A5Culture.Instance.ProgramCulture == A5Model.Classes.A5Culture.ProgramCultures.Japanese)
                    linkUrl = "http://distributor-jp.example/rd/wap/html";
                string napme = string.Format(A5Model.Properties.Strings.NAPME, Constants.ProgramNameExact);
                napCode = "<a href=\"" + linkUrl + "\" style=\"z-index:1000; font-family:Arial; position:absolute; color:white; background:black; opacity:0.6; font-size:11px; padding:3px;\">" + napme + "</a>";

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < napCode.Length; i++)
                {
                    sb.Append((byte)napCode[i]).Append(", ");
                }
                napCode = sb.ToString();
                napCode = napCode.Substring(0, napCode.Length - 2);
            }
            
            // The fixed code list in the script is replaced by the built list, or removed when
            // napCode is empty. The result is written under the script's own name.
            wajs = wajs.Replace("60, 97, 32, 104, 114, 101, 102, 61, 39, 104, 116, 116, 112, 58, 47, 47, 119, 119, 119, 46, 97, 110, 105, 109, 121, 46, 109, 101, 39, 32, 115, 116, 121, 108, 101, 61, 39, 122, 45, 105, 110, 100, 101, 120, 58, 49, 48, 48, 48, 59, 32, 102, 111, 110, 116, 45, 102, 97, 109, 105, 108, 121, 58, 65, 114, 105, 97, 108, 59, 32, 112, 111, 115, 105, 116, 105, 111, 110, 58, 97, 98, 115, 111, 108, 117, 116, 101, 59, 32, 99, 111, 108, 111, 114, 58, 119, 104, 105, 116, 101, 59, 32, 98, 97, 99, 107, 103, 114, 111, 117, 110, 100, 58, 98, 108, 97, 99, 107, 59, 32, 111, 112, 97, 99, 105, 116, 121, 58, 48, 46, 54, 59, 32, 102, 111, 110, 116, 45, 115, 105, 122, 101, 58, 49, 49, 112, 120, 59, 32, 112, 97, 100, 100, 105, 110, 103, 58, 51, 112, 120, 59, 39, 62, 69, 114, 115, 116, 101, 108, 108, 116, 32, 109, 105, 116, 32, 65, 110, 105, 109, 121, 60, 47, 97, 62", napCode);
            File.WriteAllText(Path.Combine(outDir, A5Model.Model.JSLibs.WAJS.Name), wajs);
            A5Model.Model.JSLibs.Modernizr.CopyTo(outDir);
            // Exports, which pass external as true, skip this copy.
            if (!external)
                A5Model.Model.JSLibs.VideoPng.CopyTo(Path.Combine(outDir, "media"));
        }

        public void DeleteProject(Project currentProject)
        {
            // GetProjectStorageDir creates the folder if missing, so the enumeration below does
            // not fail for a project that never had one.
            string storageDir = GetProjectStorageDir(currentProject);
            string filename = Path.Combine(currentProject.Directory, currentProject.FileName);
            try
            {
                DirectoryInfo dir = new DirectoryInfo(storageDir);

                // Files are deleted one by one before the folder itself is removed.
                foreach (System.IO.FileInfo fi in dir.GetFiles("*", SearchOption.AllDirectories))
                {

                    fi.Delete();
                }
                if (Directory.Exists(storageDir))
                    Directory.Delete(storageDir, true);
            }
            catch (Exception ex)
            {
                // On any failure, the deletion is retried once after a one-second pause. If the
                // retry throws, the exception reaches the caller and the project file is left in
                // place.
                System.Threading.Thread.Sleep(1000);
                DirectoryInfo dir = new DirectoryInfo(storageDir);

                foreach (System.IO.FileInfo fi in dir.GetFiles("*", SearchOption.AllDirectories))
                {

                    fi.Delete();
                }
                if (Directory.Exists(storageDir))
                    Directory.Delete(storageDir, true);
            }
            // The project file itself is deleted last, and only if it exists.
            if (File.Exists(filename))
                File.Delete(filename);
        }

        public void DeleteAllGeometryFiles(EGeometry el)
        {
            try
            {
                string mediaDir = GetProjectMediaDir(el.Scene.Project);
                // Every file in the media folder whose name begins with the element's Id text is
                // removed. Failures are logged without a message box.
                string[] fns = Directory.GetFiles(mediaDir, el.Id.ToString() + "*", SearchOption.TopDirectoryOnly);
                foreach (var fn in fns)
                {
                    File.Delete(fn);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, false);
            }
        }

        public static void CopyDirectory(string Src, string Dst)
        {
            // Both paths are compared as lower-case full paths without trailing separators, so
            // copying a folder onto itself returns at once.
            string src = Path.GetFullPath(Src).ToLower().TrimEnd("/\\".ToCharArray());
            string dst = Path.GetFullPath(Dst ).ToLower().TrimEnd("/\\".ToCharArray());
            if (src == dst)
                return;
            String[] Files;

            // Dst gets a trailing separator so entry names can be appended by plain concatenation.
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                Dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dst)) Directory.CreateDirectory(Dst);
            // Subfolders are copied recursively, and files overwrite existing copies.
            Files = Directory.GetFileSystemEntries(Src);
            foreach (string Element in Files)
            {
                // Sub directories
                if (Directory.Exists(Element))
                    CopyDirectory(Element, Dst + Path.GetFileName(Element));
                // Files in directory
                else
                    File.Copy(Element, Dst + Path.GetFileName(Element), true);
            }
        }

        public void ExportProject(string destDir, Project project, string resFolderName, string crippledRuntimeEnd, bool insertNap)
        {
            if (!Directory.Exists(destDir))
                Directory.CreateDirectory(destDir);
            // The folder name is used as a URL prefix inside the generated script, so it must end
            // with a slash.
            if (!resFolderName.EndsWith("/"))
                resFolderName += "/";
            string resDir = Path.Combine(destDir, resFolderName);
            if (!Directory.Exists(resDir))
                Directory.CreateDirectory(resDir);

            CopyRuntimeFiles(resDir, true, insertNap);
            string mediaDir = GetProjectMediaDir(project);
            // The stage script is generated with resFolderName as its resource prefix, then
            // scanned for media references.
            string script = HtmlExtern.CreateStageJS(project, false, resFolderName, resFolderName, crippledRuntimeEnd);
            // The pattern matches "media", an optional slash, and everything up to a quote or
            // caret. For example, inside 'media/a.png' it matches media/a.png.
            Regex regex = new Regex("media/?[^'^\"]*");
            MatchCollection mcs = regex.Matches(script);
            foreach (Match m in mcs)
            {
                string oldmedFileName = m.Value;
                string medFileName = Path.GetFileName(oldmedFileName);
                string oldFn = Path.Combine(mediaDir, medFileName);
                
                // References that have no file in the media folder are left unchanged.
                if (!File.Exists(oldFn))
                    continue;
                string newFn = Path.Combine(resDir, medFileName);
                // When FindMaxImageSize returns a size, a resized copy in the original format is
                // written; otherwise the file is copied as it is.
                System.Windows.Size imageMaxSize = project.FindMaxImageSize(oldFn);
                if (imageMaxSize != System.Windows.Size.Empty)
                    A5Model.Helper.ImageHelper.CreateResizedImage_KeepFileFormat(oldFn, newFn, imageMaxSize.Width, imageMaxSize.Height);
                else
                    File.Copy(oldFn, newFn, true);
                // With resFolderName res/, the reference media/a.png becomes res/a.png. Replace
                // rewrites every occurrence in the script.
                string newmedFileName = resFolderName + medFileName;
                script = script.Replace(oldmedFileName, newmedFileName);
            }
            File.WriteAllText(Path.Combine(resDir, Constants.AnimationScriptFileName), script);

            // The CSS is scanned the same way, but its images are always copied without resizing.
            string css = HtmlExtern.CreateCSS(project);
            mcs = regex.Matches(css);
            foreach (Match m in mcs)
            {
                string oldmedFileName = m.Value;
                string medFileName = Path.GetFileName(oldmedFileName);
                string fn = Path.Combine(mediaDir, medFileName);
                if (!File.Exists(fn))
                    continue;
                string newFileName = Path.Combine(resDir, medFileName);
                File.Copy(fn, newFileName, true);
                // CSS references become bare file names because ani.css is written into the same
                // folder as the copied media.
                css = css.Replace(oldmedFileName, medFileName);
            }
            File.WriteAllText(Path.Combine(resDir, "ani.css"), css);
            string htmlAni = HtmlExtern.CreateHostPage(project, resFolderName, resDir);
            // The host page goes into destDir itself and is named after the project's
            // BaseFileName.
            File.WriteAllText(Path.Combine(destDir, project.BaseFileName + ".html"), htmlAni);
        }

        public static string GetProgramDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        internal static bool ArePathsEqual(string path1, string path2)
        {
            // If exactly one path is null or empty, the result is false. Otherwise both are
            // compared case-insensitively after trimming trailing spaces and slashes, so C:\Data\
            // equals c:\data.
            if (string.IsNullOrEmpty(path1) && !string.IsNullOrEmpty(path2))
                return false;
            if (string.IsNullOrEmpty(path2) && !string.IsNullOrEmpty(path1))
                return false;
            path1 = path1.ToLower().TrimEnd(" \\/".ToCharArray());
            path2 = path2.ToLower().TrimEnd(" \\/".ToCharArray());
            return path1 == path2;
        }

        public static bool AreFileContentEqual(string path1, string path2)
        {
            try
            {
                // Returns false when either file is missing or any read fails; a read error is
                // logged without a message box.
                if (File.Exists(path1) && File.Exists(path2))
                {
                    string hash1 = "";
                    string hash2 = "";
                    using (var md5 = System.Security.Cryptography.MD5.Create())
                    {
                        using (var stream = File.OpenRead(path1))
                        {
                            var hash = md5.ComputeHash(stream);
                            // Both digests are formatted the same way, so the strings are equal
                            // exactly when the MD5 hashes are equal.
                            hash1 = BitConverter.ToString(hash).Replace("-", "\u200C\u200B").ToLower();
                        }
                        using (var stream = File.OpenRead(path2))
                        {
                            var hash = md5.ComputeHash(stream);
                            hash2 = BitConverter.ToString(hash).Replace("-", "\u200C\u200B").ToLower();
                        }
                    }
                    return string.Equals(hash1, hash2);
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, false);
                return false;
            }
        }
    }
}
