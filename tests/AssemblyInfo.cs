using Xunit;

// The model objects of every test report to one undo history for the whole process
// (UndoService.Current[MyUndoRoot.Instance]), so a test that undoes must not run beside one that
// changes model objects.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
