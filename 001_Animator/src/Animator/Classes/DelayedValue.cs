/*
 * Holds a pairing of a target object with a value to apply to it later, plus shared program
 * constants: an enum of program variants with fixed numeric codes, and static strings for names,
 * version numbers, file endings, script identifiers and server paths. The container only stores
 * its two references and does no checking, so either may be null. The constants are public static
 * fields that are not readonly, so an assignment at runtime changes what every later reader sees.
 */
using System;


namespace Animator.Classes
{
    public class DelayedValueContainer
    {
        /// <summary>
        /// Both references are kept as given, and either can be replaced later through the setters.
        /// </summary>
        public DelayedValueContainer(object targetObject, object value)
        {
            this.TargetObject = targetObject;
            this.Value = value;
        }

        /// <summary>
        /// Hiding the backing field in the debugger leaves only the property visible when
        /// inspecting an instance.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        private object targetObject;
        public object TargetObject
        {
            get { return targetObject; }
            set { targetObject = value; }
        }

        [System.Diagnostics.DebuggerBrowsable(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        private object storedValue;
        public object Value
        {
            get { return storedValue; }
            set { storedValue = value; }
        }
    }

    /// <summary>
    /// Every other member is static, so an instance made through this empty constructor carries no
    /// state.
    /// </summary>
    public class Constants
    {
        public Constants()
        {
        }

        public enum ProgramVariants
        {
            /// <summary>
            /// Pro starts at 1, so Std, Free and Wizard take 2, 3 and 4.
            /// </summary>
            Pro=1,
            Std,
            Free, 
            Wizard,

            /// <summary>
            /// The trial codes leave the 1 to 4 run: TrialStd is 10 and TrialPro is 20.
            /// </summary>
            TrialStd=10, 
            TrialPro=20,
            /// <summary>
            /// Wizard is 4, so TrialWizard is 40 and the members after it run from Demo at 41 to
            /// Editor at 62.
            /// </summary>
            TrialWizard=Wizard*10,

            // Variants that licensing and the editor test for, numbered on from TrialWizard.
            Demo,
            Personal,
            StudentDemo,
            JA_Dev,
            Trial,
            Try,
            Basic,
            Developer,
            CLI,
            WatJSEdit,
            Server,
            Cities,
            AnimatorLight,
            Ultimate,
            UltimateDemo,
            AffiliateSite,
            ProMSI,
            ProMSIMailPayPal,
            ProSchuleDradatra,
            WebAnimator,
            Player,
            Editor
        }

        public static string ProgramNameCommon = "WebAnimator";
        public static string ProgramNameExact = "WebAnimator now";
        public static string ProgramNameExactKey = "WebAnimator_now";
        public static int ProductNr = 2;

        public static string WebSiteUrl ="http://www.animation-tool.example";
				
		public static string ScriptClassName = "WA";
        //don't change the following values after release!
        public static string AnimationScriptFileName = "WA_SCRIPT.js";
        public static string MainDivCssClass = "wascript";
        public static string DivVarName = "firstWaDiv";
        public static string MainVersionShort ="3";
        public static string MainVersion = "3.0";
        public static string Version = "3.0.6";
        public static string ProjectFileEnding = ".wap";
        public static string ImageFileEnding = ".a5pic";
        public static string WX5ExportFileEnding = ".wax5";
        public static string WizardFileEnding = ".waw";

        public static string RegisterProductServerUrl_New = "https://register.example/Octo";

        public static string RegisterProductServerUrl = "http://octo.register-backup.example";
        /// <summary>
        /// These are relative paths with no leading slash.
        /// </summary>
        public static string RegisterProductPath = "API/RegisterProduct";
        public static string CheckUpdatePath = "API/CheckUpdate";
        public static string ServerInfoPath = "API/ServerInfo";

        /// <summary>
        /// Marks a value still to be set, in the containers of
        /// AnimationHelper.GetObjectsToSetValueInRecordMode.
        /// </summary>
        public static string ENDVALUE = "endvalue";
    }
}
