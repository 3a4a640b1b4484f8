/*
 * Struct of text-search options: an identifier, the search text, the direction, case matching and
 * find-next.
 */
namespace IxneVia.Client.Core.ViewModels.Browser
{
    public struct FindParameters
    {
        public int Identifier;
        public string SearchText;
        public bool Forward;
        public bool MatchCase;
        public bool FindNext;
    }
}
