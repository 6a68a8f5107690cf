using System;

namespace Animator.Model
{
    /// <summary>
    /// A symbol of the library as it is dragged onto the stage (clipboard format
    /// "Animator.Model.ESVGSymbol").
    /// </summary>
    [Serializable]
    public class SVGSymbol
    {
        /// <summary>SVG code of the symbol.</summary>
        public string SVG { get; set; }
    }
}
