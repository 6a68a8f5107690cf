using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using A5Interfaces;
using AnimatorWizard.Model;
using AnimatorWizard.Strings;
using Xunit;

namespace Animator.Tests
{
    public class WizardTests
    {
        /// <summary>
        /// A template whose Save writes fixed settings, as the wizard templates write their JSON.
        /// </summary>
        class SavingTemplate : ITemplate
        {
            public const string Settings = "{\"Slides\":[\"a.png\",\"b.png\"],\"Width\":800}";

            public string GroupName { get { return ""; } }
            public int GroupSortNum { get { return 0; } }
            public string DisplayName { get { return "Saving"; } }
            public int SortNum { get { return 0; } }
            public int Version { get { return 1; } }
            public object Project { get; set; }
            public bool IsGeneratingScenes { get { return true; } }
            public bool IsGeneratingFunctions { get { return false; } }
            public IEnumerable ShowTemplateDialog(string templateSettingsJson) { return null; }
            public object CreatedJavaScriptProject { get { return null; } }
            public void CleanUp() { }
            public object Dummy1 { get; set; }
            public object Dummy2 { get; set; }
            public object Dummy3 { get; set; }
            public void Save(string filename) { File.WriteAllText(filename, Settings); }
        }

        /// <summary>
        /// A wizard file keeps the project name, the template (by its type name, which the wizard
        /// matches on open) and the template's settings.
        /// </summary>
        [Fact]
        public void WizardSaveFile_SaveThenLoadKeepsProjectTemplateAndSettings()
        {
            string file = Path.GetTempFileName();
            try
            {
                new WizardSaveFile("My Banner", new SavingTemplate()).Save(file);
                WizardSaveFile loaded = new WizardSaveFile(file);

                Assert.Equal("My Banner", loaded.ProjectName);
                Assert.Equal(typeof(SavingTemplate).FullName, loaded.TemplateName);
                Assert.Equal(SavingTemplate.Settings, loaded.SavedJSON);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A file without template settings is refused, as the open command expects.
        /// </summary>
        [Fact]
        public void WizardSaveFile_FileWithoutSettingsIsRejected()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "{\"ProjectName\":\"x\",\"TemplateName\":\"TemplateSlideShow.Template\",\"SavedJSON\":\"\"}");
                Assert.Throws<FileLoadException>(() => new WizardSaveFile(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Every key of the wizard's StringResources is in the embedded .resx.
        /// </summary>
        [Fact]
        public void StringResources_EveryKeyHasAText()
        {
            PropertyInfo[] keys = typeof(StringResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).ToArray();
            Assert.NotEmpty(keys);
            string[] missing = keys.Where(p => p.GetValue(null) == null).Select(p => p.Name).ToArray();
            Assert.Empty(missing);
        }
    }
}
