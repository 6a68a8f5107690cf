using System.ComponentModel;
using Animator.Interfaces;
using Animator.Model;

namespace Animator.View
{
    /// <summary>
    /// One row of the timeline: either an element (IsElementGroup, the header of its animations)
    /// or one animation of that element.
    /// </summary>
    public class AnimationViewModel : ISelectable, INotifyPropertyChanged
    {
        private readonly AnimationCollectionViewModel owner;
        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public AnimationViewModel(AnimationCollectionViewModel owner, Element element, Animation animation)
        {
            this.owner = owner;
            Element = element;
            Animation = animation;
        }

        public Element Element { get; private set; }

        public Animation Animation { get; private set; }

        public bool IsElementGroup
        {
            get { return Animation == null; }
        }

        public string Name
        {
            get { return IsElementGroup ? Element.Name : Animation.Property.PropName; }
        }

        public bool CanSelect
        {
            get { return true; }
        }

        /// <summary>
        /// Bound to the list item; a change is passed to the selection service of the collection.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                if (owner == null) return;
                if (value) owner.SelectionService.AddToSelection(this);
                else owner.SelectionService.RemoveFromSelection(this);
            }
        }
    }
}
