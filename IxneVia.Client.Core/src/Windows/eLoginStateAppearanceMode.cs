/*
 * Two appearance modes; DiscreteShow is the zero default.
 */
namespace IxneVia.Client.Core.Windows
{
    public enum eLoginStateAppearanceMode
    {
        DiscreteShow,
        FadedShow
    }
}
