namespace A5Model.Model.GoogleWebFontApi
{
    /// <summary>
    /// Type of web font.
    /// </summary>
    public enum WebFontTypes
    {
        /// <summary>
        /// Built-in web font.
        /// </summary>
        BuiltIn,
        /// <summary>
        /// Google web font.
        /// </summary>
        Google,
        /// <summary>
        /// Web font the user chose to load.
        /// </summary>
        User,
    }
}
