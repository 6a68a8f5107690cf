namespace WebAnimatorGo {
    /// <summary>
    ///   Klasa zasobu wyszukiwania z wyrazami łańcuchowymi okreslonymi i zależnymi od jezyka itp.
    /// </summary>
    // Ta klasa została automatycznie wygenerowana przez klase StronglyTypedResourceBuilder
    // za pomocą narzędzia z narzędziami, takimi jak ResGen lub Visual Studio.
    // Aby dodać lub usunac członka, edytuj plik ResX, a następnie uruchom ponownie narzędzie ResGen
    // z opcją /str lub ponownie utwórz projekt programu Visual Studio.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ActionTable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ActionTable() {
        }
        
        /// <summary>
        ///   Zwraca buforowane przez klase wyszukiwanie wystąpienie ResourceManager używane przez tę klase.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WebAnimatorGo.ActionTable", typeof(ActionTable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Przesłania bieżącą wartość właściwości CurrentUICulture bieżącego wątku dla wszystkich
        ///   przydziałów zasobu przy użyciu tej wstępnie zdefiniowanej klasy wyszukiwania zasobu.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
