using System.Collections.Generic;

namespace Animator.Pixabay
{
    /// <summary>
    /// One result page of the image cache server (Pixabay field names).
    /// </summary>
    public class Query
    {
        public int totalHits { get; set; }

        public List<Hit> Hits { get; set; }
    }
}
