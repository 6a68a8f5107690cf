/*
 * Adds a product number to templates that implement it.
 */
namespace A5Interfaces
{
    public interface ITemplate_2
    {
        int ProductNr { get; }
    }
}
