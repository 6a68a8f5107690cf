/*
 * Contract for a template that is grouped and ordered by group and sort numbers. It opens a dialog
 * from JSON settings, exposes the JavaScript project it created, and can save or clean up.
 */
using System;
using System.Collections.Generic;

namespace A5Interfaces
{
    public interface ITemplate
    {
        string GroupName { get; }
        int GroupSortNum { get; }
        string DisplayName { get; }
        int SortNum { get; }
        int Version { get; }
        object Project { get; set; }
        bool IsGeneratingScenes { get; }
        bool IsGeneratingFunctions { get; }

        /// <summary>
        /// The settings arrive as a JSON string, and the result is a non-generic sequence whose
        /// items callers must cast.
        /// </summary>
        System.Collections.IEnumerable ShowTemplateDialog(string templateSettingsJson);
        object CreatedJavaScriptProject { get; }

        void CleanUp();

        object Dummy1 { get; set; }
        object Dummy2 { get; set; }
        object Dummy3 { get; set; }

        void Save(string filename);
    }
}
