// Stand-in for the MonitoredUndo library, written from its callers in this solution (not the
// vendor's code). The interfaces the model classes implement.
using System.Collections.Specialized;

namespace MonitoredUndo
{
    /// <summary>An object whose changes are recorded; it names the root object of its undo history.</summary>
    public interface ISupportsUndo
    {
        object GetUndoRoot();
    }

    /// <summary>Told after one of its own changes has been undone or redone.</summary>
    public interface ISupportUndoNotification
    {
        void UndoHappened(Change change);

        void RedoHappened(Change change);
    }

    /// <summary>Decides which of its changes are recorded.</summary>
    public interface IUndoMetadata
    {
        bool CanUndoProperty(string propertyName, object oldValue, object newValue);

        bool CanUndoCollectionChange(string propertyName, object collection, NotifyCollectionChangedEventArgs e);
    }
}
