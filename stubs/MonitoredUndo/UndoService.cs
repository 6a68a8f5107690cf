// Stand-in for the MonitoredUndo library, written from its callers in this solution (not the
// vendor's code). The entry points: the undo root per root object, batches, and the factory
// through which the model reports its changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MonitoredUndo
{
    public class UndoService
    {
        private readonly Dictionary<object, UndoRoot> roots = new Dictionary<object, UndoRoot>();

        private UndoService()
        {
        }

        public static UndoService Current { get; } = new UndoService();

        /// <summary>The undo root of the given root object, made on first use.</summary>
        public UndoRoot this[object root]
        {
            get
            {
                UndoRoot undoRoot;
                if (!roots.TryGetValue(root, out undoRoot))
                {
                    undoRoot = new UndoRoot(root);
                    roots.Add(root, undoRoot);
                }
                return undoRoot;
            }
        }
    }

    /// <summary>Groups the changes made until Dispose into one undo step.</summary>
    public class UndoBatch : IDisposable
    {
        private readonly UndoRoot undoRoot;

        public UndoBatch(ISupportsUndo instance, string description, bool consolidateChangesForSameInstance = false)
        {
            undoRoot = UndoService.Current[instance.GetUndoRoot()];
            undoRoot.BeginChangeSetBatch(description, consolidateChangesForSameInstance);
        }

        public void Dispose()
        {
            undoRoot.EndChangeSetBatch();
        }
    }

    /// <summary>Records the changes that ISupportsUndo objects report, unless their IUndoMetadata refuses them.</summary>
    public static class DefaultChangeFactory
    {
        public static void OnChanging(object instance, string propertyName, object oldValue, object newValue)
        {
            UndoRoot root = GetUndoRoot(instance);
            if (root == null || root.IsUndoingOrRedoing || Equals(oldValue, newValue))
                return;
            IUndoMetadata metadata = instance as IUndoMetadata;
            if (metadata != null && !metadata.CanUndoProperty(propertyName, oldValue, newValue))
                return;
            root.AddChange(new PropertyChange(instance, propertyName, oldValue, newValue), propertyName);
        }

        public static void OnCollectionChanged(object instance, string propertyName, object collection, NotifyCollectionChangedEventArgs e)
        {
            // A reset tells neither the removed items nor their places, so it cannot be undone.
            UndoRoot root = GetUndoRoot(instance);
            IList list = collection as IList;
            if (root == null || root.IsUndoingOrRedoing || list == null || e.Action == NotifyCollectionChangedAction.Reset)
                return;
            IUndoMetadata metadata = instance as IUndoMetadata;
            if (metadata != null && !metadata.CanUndoCollectionChange(propertyName, collection, e))
                return;
            root.AddChange(new CollectionChange(instance, propertyName, list, e), propertyName);
        }

        private static UndoRoot GetUndoRoot(object instance)
        {
            object root = (instance as ISupportsUndo)?.GetUndoRoot();
            return root == null ? null : UndoService.Current[root];
        }
    }
}
