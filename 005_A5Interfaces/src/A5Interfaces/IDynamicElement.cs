/*
 * Describes a dynamic element by type name, display name and image URI.
 */
namespace A5Interfaces
{
    public interface IDynamicElement
    {
        string ElementTypeName { get; }
        string ElementDisplayName { get; }
        string ImageUri { get; }
    }
}
