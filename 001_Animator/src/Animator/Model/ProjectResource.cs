namespace Animator.Model
{
    /// <summary> This class represents resources, needed mostly for serialization. </summary>
    public class ProjectResource
    {
        /// <summary>
        /// Kind of media file copied into the project media directory.
        /// </summary>
        public enum Resourcetypes
        {
            Image,
            Video,
            Audio
        }
    }
}
