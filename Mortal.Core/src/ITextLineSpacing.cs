/*
 * Declares a single UpdateTextLineSpacing method that takes the text as a string.
 */
namespace Mortal.Core
{
    public interface ITextLineSpacing
    {
        void UpdateTextLineSpacing(string text);
    }
}
