/*
 * A group of live animation sets with a flag for predefined groups. Replacing the Sets collection
 * raises a change notification but is not undo-recorded.
 */
using System;
using System.Collections.ObjectModel;

namespace Animator.Model
{
    [Serializable]
    public class LiveAnimationSetCollection : ModelBase
    {
      private ObservableCollection<LiveAnimationSet> sets;

      public LiveAnimationSetCollection()
      {
        this.Sets = new ObservableCollection<LiveAnimationSet>();
      }

      public ObservableCollection<LiveAnimationSet> Sets
      {
        get
        {
          return this.sets;
        }
        set
        {
          if (this.sets == value)
            return;
          this.sets = value;
          this.FirePropertyChanged("Sets");
        }
      }

      public bool IsPredefinedSet { get; set; }
    }
}
