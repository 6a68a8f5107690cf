namespace A5Model.Model
{
    /// <summary>
    /// Base of the template settings saved as JSON; TypeName tells which template they belong to.
    /// </summary>
    public class DiskModelBase
    {
        public string TypeName { get; set; }
    }
}
