/*
 * Defines two event-argument types: one carries a numeric timeline time, the other carries a JSON
 * text of changes. Callers can test whether that text is non-empty and then parse it into a list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace Animator.CEF
{
    public class TimelineEvents : EventArgs
    {
        #region Private Members
        private double time;
        #endregion

        #region Constructors
        public TimelineEvents() { }
        #endregion

        #region Public Properties
        /// <summary>
        /// Plain get/set over the field, with no range check, so any double, including negative or
        /// NaN, passes through.
        /// </summary>
        public double Time
        {
            get { return time; }
            set { time = value; }
        }
        #endregion
    }

    public class ManipulationEvents : EventArgs
    {
        #region Private Members
        private string changes;
        #endregion

        #region Constructors
        public ManipulationEvents() { }
        #endregion

        #region Public Properties
        public string Changes
        {
            get { return changes; }
            set { changes = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// False for both null and empty text; check it before calling GetChanges.
        /// </summary>
        public bool HasChanges()
        {
            return !string.IsNullOrEmpty(Changes);
        }

        public List<object> GetChanges()
        {

            // Expects the text to be a JSON array; each element comes back as an untyped Json.NET
            // value.
            List<object> changeList = JsonConvert.DeserializeObject<List<object>>(Changes);
            return changeList;

        }
        #endregion
    }
}
