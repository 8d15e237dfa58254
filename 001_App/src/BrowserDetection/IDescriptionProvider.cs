/*
 * Declares a single-method contract for types that supply a text description.
 */
namespace BrowserDetection
{
    internal interface IDescriptionProvider
    {
        string GetDescription();
    }
}
