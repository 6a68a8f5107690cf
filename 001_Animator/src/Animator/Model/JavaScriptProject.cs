/*
 * Holds a project's JavaScript functions and hands out filtered views over them: RealFunctions
 * hides globals sections, while AllFunctions shows every function.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace Animator.Model
{
    [Serializable]
    public class JavaScriptProject : ModelBase
    {
        private ObservableCollection<JavaScriptFunction> functions;

        public JavaScriptProject()
        {
            this.Functions = new ObservableCollection<JavaScriptFunction>();
        }

        public ObservableCollection<JavaScriptFunction> Functions
        {
            get
            {
                return this.functions;
            }
            set
            {
                // Replacing the collection is not undo-recorded, unlike changes to the functions'
                // own properties.
                if (this.functions == value)
                    return;
                this.functions = value;
                this.FirePropertyChanged("Functions");
            }
        }

        /// <summary>
        /// Each read builds a new CollectionViewSource, so callers get separate views over the same
        /// collection, each with its own filter and current item.
        /// </summary>
        public ICollectionView RealFunctions
        {
            get
            {
                ICollectionView collectionView = new CollectionViewSource()
                {
                    Source = this.functions
                }.View;
                collectionView.Filter = new Predicate<object>(this.IsNoGlobalsSection);
                return collectionView;
            }
        }

        private bool IsNoGlobalsSection(object item)
        {
            // Assumes each item is a JavaScriptFunction; a null item, or one of another type,
            // throws here.
            return !(item as JavaScriptFunction).IsGlobalsSection;
        }

        public ICollectionView AllFunctions
        {
            get
            {
                ICollectionView collectionView = new CollectionViewSource()
                {
                    Source = this.functions
                }.View;
                collectionView.Filter = new Predicate<object>(this.AcceptEveryFunction);
                return collectionView;
            }
        }

        private bool AcceptEveryFunction(object item)
        {
            return true;
        }
    }
}
