/*
 * Saves and reloads a wizard project as one JSON file holding a project name, a template name and
 * the template's own saved JSON as a string. The ITemplate constructor captures a template by
 * letting it write to a temporary file and reading that text back. Save serializes the three
 * properties with Json.NET, and the path constructor reads such a file back, rejecting it unless
 * the template name and template JSON are non-empty.
 */
using Newtonsoft.Json; // to save a class to json and load it back
using System;
using System.IO;

namespace AnimatorWizard.Model
{
    /// <summary>
    /// this class is to save the Wizard project 
    /// </summary>
    [Serializable()]
    public class WizardSaveFile
    {
        // #######################################################################
        public WizardSaveFile()
        {
        }

        // #######################################################################
        public WizardSaveFile(string name, string template, string json)
        {
            this.ProjectName = name;
            this.TemplateName = template;
            this.SavedJSON = json;
        }

        // #######################################################################
        public WizardSaveFile(string name, A5Interfaces.ITemplate template)
        {
            // GetTempFileName creates an empty file, so template.Save writes to an existing path,
            // which is deleted once its text has been read.
            string jsonPath = System.IO.Path.GetTempFileName();
            template.Save(jsonPath);
            string json;

            using (StreamReader jsonFilestream = new StreamReader(jsonPath))
            {
                json = jsonFilestream.ReadToEnd();
                jsonFilestream.Close();
            }

            // Deletion comes after the using block so that the reader has already released the
            // file.
            File.Delete(jsonPath);
            this.ProjectName = name;
            // Whatever the template's ToString returns becomes the template name that loading
            // later requires to be non-empty.
            this.TemplateName = template.ToString();
            this.SavedJSON = json;
        }

        // #######################################################################
        public void Save(string path)
        {
            // save yourself
            string json = JsonConvert.SerializeObject(this);

            // Passing false means any existing file at path is overwritten rather than appended
            // to.
            using (StreamWriter jsonFilestream = new StreamWriter(path, false)) {
                jsonFilestream.Write(json);
                jsonFilestream.Flush();
                jsonFilestream.Close();
            }
        }

        // #######################################################################
        public WizardSaveFile(string path)
        {
            string json;

            using (StreamReader jsonFilestream = new StreamReader(path)) {
                json = jsonFilestream.ReadToEnd();
                jsonFilestream.Close();
            }

            // Json.NET builds this object through the public parameterless constructor, so the
            // path-taking constructor is not entered again.
            WizardSaveFile save = JsonConvert.DeserializeObject<WizardSaveFile>(json);
            // ProjectName is copied even when it is null or empty; only the template fields are
            // required.
            if (save != null && save.TemplateName != null && save.SavedJSON != null && save.TemplateName.Length > 0 && save.SavedJSON.Length > 0) {
                this.ProjectName = save.ProjectName;
                this.TemplateName = save.TemplateName;
                this.SavedJSON = save.SavedJSON;
            } else {
                throw new System.IO.FileLoadException("Invalid save file");
            }
        }



        string projectName;
        public string ProjectName {
            get {
                return projectName;
            }
            set {
                projectName = value;
            }
        }

        string templateName;
        public string TemplateName {
            get {
                return templateName;
            }
            set {
                templateName = value;
            }
        }

        string savedJson;
        public string SavedJSON {
            get {
                return savedJson;
            }
            set {
                savedJson = value;
            }
        }
    }
}
