using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Animator.Model
{
    /// <summary>
    /// The recently opened projects, newest first.
    /// </summary>
    public class RecentProjectList
    {
        /// <summary>Number of projects kept.</summary>
        private const int MaxCount = 10;

        public RecentProjectList()
        {
            Projects = new ObservableCollection<RecentProject>();
        }

        public ObservableCollection<RecentProject> Projects { get; set; }

        /// <summary>
        /// Forgets the project with that path.
        /// </summary>
        public void RemovePath(string path)
        {
            foreach (RecentProject project in Projects.Where(p => string.Equals(p.Path, path, StringComparison.OrdinalIgnoreCase)).ToList())
                Projects.Remove(project);
        }

        /// <summary>
        /// Puts the project with that path first (adding it in the given group if it is new) and
        /// drops the oldest beyond the maximum.
        /// </summary>
        public void NewOrUpdatePath(string path, string groupName)
        {
            RecentProject project = Projects.FirstOrDefault(p => string.Equals(p.Path, path, StringComparison.OrdinalIgnoreCase));
            if (project == null)
                project = new RecentProject() { Path = path, GroupName = groupName };
            else
                Projects.Remove(project);
            project.LastUsed = DateTime.Now;
            Projects.Insert(0, project);
            while (Projects.Count > MaxCount)
                Projects.RemoveAt(Projects.Count - 1);
        }
    }

    /// <summary>
    /// A recently opened project.
    /// </summary>
    public class RecentProject
    {
        public string Path { get; set; }

        public string GroupName { get; set; }

        public DateTime LastUsed { get; set; }

        public override string ToString()
        {
            return System.IO.Path.GetFileNameWithoutExtension(Path);
        }
    }
}
