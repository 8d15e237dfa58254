/*
 * Empty common base for the content loaders; it holds no state.
 */
namespace App.Settings2
{
    internal abstract class ContentLoaderBase
    {
        protected ContentLoaderBase()
        {
        }
    }
}
