using System;
using System.Windows;

namespace Animator.Model
{
    /// <summary>
    /// A guide line on the stage, saved with the project.
    /// </summary>
    [Serializable]
    public class Helpline
    {
        /// <summary>A horizontal line runs through Start.Y, a vertical one through Start.X.</summary>
        public bool IsHorizontal { get; set; }

        public Point Start { get; set; }
    }
}
