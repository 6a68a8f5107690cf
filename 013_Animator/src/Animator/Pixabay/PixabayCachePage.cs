namespace Animator.Pixabay
{
    /// <summary>
    /// An entry of the page list: its number and the request that fetches it.
    /// </summary>
    public class PixabayCachePage
    {
        public string Number { get; set; }

        public string Request { get; set; }
    }
}
