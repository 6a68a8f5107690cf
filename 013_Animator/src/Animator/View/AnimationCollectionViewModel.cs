/*
 * Builds the flat row list of the timeline: each scene element followed by its animations. It
 * subscribes to both the animation collection and the scene's elements. Any change rebuilds every
 * row and clears the selection. The list view is created once over the same rows collection, so it
 * stays valid across loads.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Data;
using Animator.Controls;
using Animator.Model;

namespace Animator.View
{
    /// <summary>
    /// The rows of the timeline for one storyboard: each element of the scene followed by its
    /// animations. Kept up to date while the storyboard's animations or the scene's elements
    /// change, until Unload.
    /// </summary>
    public class AnimationCollectionViewModel
    {
        /// <summary>
        /// Readonly so the view built on it keeps working after reloads.
        /// </summary>
        private readonly ObservableCollection<AnimationViewModel> rows = new ObservableCollection<AnimationViewModel>();
        private ObservableCollection<Animation> animations;
        private Scene scene;
        private ListCollectionView view;

        public AnimationCollectionViewModel()
        {
            SelectionService = new SelectionService(this);
            Mode = SelectionModes.Select;
        }

        public SelectionService SelectionService { get; private set; }

        public SelectionModes Mode { get; set; }

        public void LoadCollection(Storyboard storyboard, ObservableCollection<Animation> animations, Scene scene)
        {
            // Detaches the handlers from any previously loaded collections before attaching new
            // ones.
            Unload();
            this.animations = animations;
            this.scene = scene;
            animations.CollectionChanged += Source_CollectionChanged;
            scene.Elements.CollectionChanged += Source_CollectionChanged;
            Rebuild();
        }

        public void Unload()
        {
            if (animations != null) animations.CollectionChanged -= Source_CollectionChanged;
            if (scene != null) scene.Elements.CollectionChanged -= Source_CollectionChanged;
            animations = null;
            scene = null;
            SelectionService.ClearSelection();
            rows.Clear();
        }

        public ListCollectionView GetListCollectionView()
        {
            // Created on first call; later calls return the same view.
            if (view == null) view = new ListCollectionView(rows);
            return view;
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, whether add, remove, move or reset, rebuilds the rows.
            Rebuild();
        }

        private void Rebuild()
        {
            // The row objects are recreated below, so selections of the old rows are cleared
            // first.
            SelectionService.ClearSelection();
            rows.Clear();
            // After Unload, rows stay empty.
            if (scene == null || animations == null) return;
            foreach (Element element in scene.Elements)
            {
                rows.Add(new AnimationViewModel(this, element, null));
                // Elements A and B with animations a1(A), b1(B), a2(A) give rows A, a1, a2, B, b1.
                // An animation whose element is not in the scene gets no row.
                foreach (Animation animation in animations.Where(a => a.Element == element))
                    rows.Add(new AnimationViewModel(this, element, animation));
            }
        }
    }
}
