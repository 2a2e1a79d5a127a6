namespace SOLMEREN
{
    /// <summary>
    /// The watcher of the selection that Revit_SOLMEREN keeps a field for. The add-in follows the
    /// selection through the SelectionChanged event instead, so nothing more is asked of it.
    /// </summary>
    public class SelectionChangedWatcher
    {
    }
}
