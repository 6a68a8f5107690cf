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
        private readonly string name;

        public SVGSymbol(string name, string svg)
        {
            this.name = name;
            SVG = svg;
        }

        /// <summary>SVG code of the symbol.</summary>
        public string SVG { get; set; }

        public override string ToString()
        {
            return name;
        }
    }
}
