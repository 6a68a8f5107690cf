// Stand-in for the MonitoredUndo library, written from its callers in this solution (not the
// vendor's code). The undo history of one root object: undo and redo stacks of change sets,
// and the batch that groups the changes of one edit into one undo step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MonitoredUndo
{
    /// <summary>The changes of one edit, undone and redone as one step.</summary>
    public class ChangeSet
    {
        internal readonly List<Change> Changes = new List<Change>();

        internal ChangeSet(string description)
        {
            Description = description;
        }

        public string Description { get; }

        internal void Add(Change change, bool consolidate)
        {
            // Consolidated: a property set again in the same batch keeps its first old value and
            // takes the latest new value.
            if (consolidate && change is PropertyChange property)
            {
                PropertyChange earlier = Changes.OfType<PropertyChange>()
                    .FirstOrDefault(c => ReferenceEquals(c.Target, change.Target) && Equals(c.ChangeKey, change.ChangeKey));
                if (earlier != null)
                {
                    earlier.NewValue = property.NewValue;
                    return;
                }
            }
            Changes.Add(change);
        }

        internal void Undo()
        {
            for (int i = Changes.Count - 1; i >= 0; i--)
                Changes[i].Undo();
        }

        internal void Redo()
        {
            foreach (Change change in Changes)
                change.Redo();
        }

        public override string ToString()
        {
            return Description;
        }
    }

    public class UndoRoot
    {
        private readonly List<ChangeSet> undoStack = new List<ChangeSet>();
        private readonly List<ChangeSet> redoStack = new List<ChangeSet>();
        private ChangeSet batch;
        private int batchDepth;
        private bool consolidateBatch;

        internal UndoRoot(object root)
        {
            Root = root;
        }

        public event EventHandler UndoStackChanged;

        public event EventHandler RedoStackChanged;

        internal object Root { get; }

        public bool IsInBatch
        {
            get { return batchDepth > 0; }
        }

        public bool IsUndoingOrRedoing { get; private set; }

        public bool CanUndo
        {
            get { return undoStack.Count > 0; }
        }

        public bool CanRedo
        {
            get { return redoStack.Count > 0; }
        }

        /// <summary>The undo steps, newest first.</summary>
        public IEnumerable<ChangeSet> UndoStack
        {
            get { return Enumerable.Reverse(undoStack).ToList(); }
        }

        /// <summary>The redo steps, next first.</summary>
        public IEnumerable<ChangeSet> RedoStack
        {
            get { return Enumerable.Reverse(redoStack).ToList(); }
        }

        /// <summary>Opens a batch; nested batches join the outermost one, which becomes one undo step when it ends.</summary>
        public void BeginChangeSetBatch(string description, bool consolidateChangesForSameInstance)
        {
            if (batchDepth++ == 0)
            {
                batch = new ChangeSet(description);
                consolidateBatch = consolidateChangesForSameInstance;
            }
        }

        public void EndChangeSetBatch()
        {
            if (batchDepth == 0)
                return;
            if (--batchDepth == 0)
            {
                ChangeSet finished = batch;
                batch = null;
                if (finished.Changes.Count > 0)
                    Push(finished);
            }
        }

        /// <summary>Records a change: into the open batch, or else as an undo step of its own.</summary>
        public void AddChange(Change change, string description)
        {
            if (IsUndoingOrRedoing)
                return;
            if (IsInBatch)
            {
                batch.Add(change, consolidateBatch);
                return;
            }
            ChangeSet set = new ChangeSet(description);
            set.Add(change, false);
            Push(set);
        }

        public void Undo()
        {
            if (!CanUndo)
                return;
            ChangeSet set = undoStack[undoStack.Count - 1];
            undoStack.RemoveAt(undoStack.Count - 1);
            IsUndoingOrRedoing = true;
            try
            {
                set.Undo();
                // The stacks' events are raised while IsUndoingOrRedoing is still true, so their
                // handlers can tell an undo or redo from a new change.
                redoStack.Add(set);
                UndoStackChanged?.Invoke(this, EventArgs.Empty);
                RedoStackChanged?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                IsUndoingOrRedoing = false;
            }
        }

        public void Redo()
        {
            if (!CanRedo)
                return;
            ChangeSet set = redoStack[redoStack.Count - 1];
            redoStack.RemoveAt(redoStack.Count - 1);
            IsUndoingOrRedoing = true;
            try
            {
                set.Redo();
                undoStack.Add(set);
                UndoStackChanged?.Invoke(this, EventArgs.Empty);
                RedoStackChanged?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                IsUndoingOrRedoing = false;
            }
        }

        /// <summary>Forgets the history, and the changes gathered so far by an open batch.</summary>
        public void Clear()
        {
            undoStack.Clear();
            redoStack.Clear();
            batch?.Changes.Clear();
            UndoStackChanged?.Invoke(this, EventArgs.Empty);
            RedoStackChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Push(ChangeSet set)
        {
            undoStack.Add(set);
            UndoStackChanged?.Invoke(this, EventArgs.Empty);
            if (redoStack.Count > 0)
            {
                redoStack.Clear();
                RedoStackChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
