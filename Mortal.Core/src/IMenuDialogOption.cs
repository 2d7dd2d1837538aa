/*
 * Declares a single parameterless UpdateContent method for implementers to provide.
 */
namespace Mortal.Core
{
    public interface IMenuDialogOption
    {
        void UpdateContent();
    }
}
