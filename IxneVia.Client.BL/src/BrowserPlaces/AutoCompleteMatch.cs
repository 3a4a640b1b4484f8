/*
 * Pairs a candidate place with its match priority tier and its summed keyword score bonus, which
 * the suggestion ordering sorts by.
 */
namespace IxneVia.Client.BL.BrowserPlaces
{
    public class AutoCompleteMatch
    {
        public enum AutoCompleteMatchPriorities
        {
            ExactMatchToBeginning = 3,
            MatchAllKeywords = 2,
            MatchSomeKeywords = 1
        }

        public BrowserPlace Place;
        public AutoCompleteMatchPriorities AutoCompleteMatchPriority;
        public int ScoreBonus;
    }
}
