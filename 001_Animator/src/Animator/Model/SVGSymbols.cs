using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Animator.Classes;

namespace Animator.Model
{
    /// <summary>
    /// The symbol library: the .svg files in the "Symbols" folder beside the program.
    /// </summary>
    public class SVGSymbols
    {
        /// <summary>
        /// Reads the library; a missing folder gives no symbols, an unreadable file is left out.
        /// </summary>
        public SVGSymbols()
        {
            Symbols = new List<SVGSymbol>();
            string dir = Path.Combine(StorageHelper.GetProgramDir(), "Symbols");
            if (!Directory.Exists(dir))
                return;
            foreach (string file in Directory.GetFiles(dir, "*.svg").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    Symbols.Add(new SVGSymbol(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file)));
                }
                catch (IOException ex)
                {
                    Logger.LogError(ex, false);
                }
            }
        }

        public List<SVGSymbol> Symbols { get; private set; }
    }
}
