using System.Globalization;

namespace A5Model.Classes
{
    /// <summary>
    /// Culture the program runs in: the one chosen in the configuration, which defaults to the user
    /// interface language at the first start; every other language runs in English.
    /// </summary>
    public class A5Culture
    {
        public enum ProgramCultures
        {
            English,
            Germany,
            IT,
            Japanese
        }

        private static A5Culture instance;

        private A5Culture()
        {
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "de":
                    this.ProgramCulture = ProgramCultures.Germany;
                    break;
                case "it":
                    this.ProgramCulture = ProgramCultures.IT;
                    break;
                case "ja":
                    this.ProgramCulture = ProgramCultures.Japanese;
                    break;
                default:
                    this.ProgramCulture = ProgramCultures.English;
                    break;
            }
        }

        public static A5Culture Instance
        {
            get
            {
                if (instance == null)
                {
                    // Set before the configuration loads, whose defaults take the culture from here.
                    instance = new A5Culture();
                    instance.ProgramCulture = Animator.Model.Configuration.Instance.ProgramCulture;
                }
                return instance;
            }
        }

        public ProgramCultures ProgramCulture { get; private set; }

        /// <summary> The CultureInfo that belongs to ProgramCulture. </summary>
        public CultureInfo ProgramCultureInfo
        {
            get
            {
                switch (this.ProgramCulture)
                {
                    case ProgramCultures.Germany:
                        return new CultureInfo("de-DE");
                    case ProgramCultures.IT:
                        return new CultureInfo("it-IT");
                    case ProgramCultures.Japanese:
                        return new CultureInfo("ja-JP");
                    default:
                        return new CultureInfo("en-US");
                }
            }
        }

        /// <summary> Two-letter region of the system, taken before the program changes the thread culture. </summary>
        public string OriginalRegionInfo { get; set; }
    }
}
