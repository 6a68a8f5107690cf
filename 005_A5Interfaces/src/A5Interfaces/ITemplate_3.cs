/*
 * Contract for a wizard-style template window driven by the host. The host builds the window from
 * JSON settings and asks which of next, back, cancel, preview and save are allowed. The template
 * raises finish or cancel events and supplies storyboards for GIF export.
 */
using System;
using System.Windows;

namespace A5Interfaces
{
    public interface ITemplate_3
    {
        String UniqueName { get; }
        bool GIFExportEnabled { get; }

        void GIFExportDoPrepare(object project);

        Window GetWindow(String templateSettingsJson);
        System.Collections.IEnumerable GetResult();
        void SetWizardMode(bool wizardMode);
        bool GetWizardMode();
        bool CanNext();
        bool CanBack();
        bool CanCancel();
        void DoNext();
        void DoBack();
        void DoCancel();
        bool CanPreview();
        bool CanSave();
        void DisposeWindow();

        event EventHandler WizardFinish;
        event EventHandler WizardCancel;

        /// <summary>
        /// Returns the scene and storyboard for the given time through out parameters, both typed
        /// as object.
        /// </summary>
        void GetStoryboardFor(object projectObj, TimeSpan gifTime, out object sceneObj, out object storyboardObj);
        TimeSpan GetGIFDuration(object projectObj);
        void ReActivateAfterCompleted();
    }
}
