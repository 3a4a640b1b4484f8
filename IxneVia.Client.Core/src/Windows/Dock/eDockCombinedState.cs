/*
 * PreRun comes first. Then Left, Right and Top each have five stages in the same order as
 * eDockExpansionState.
 */
namespace IxneVia.Client.Core.Windows.Dock
{
    public enum eDockCombinedState
    {
        PreRun,
        /// <summary>
        /// With PreRun as 0, Left_Initial is 1, Right_Initial is 6 and Top_Initial is 11.
        /// </summary>
        Left_Initial,
        Left_Compact,
        Left_Regular,
        Left_Expanded,
        Left_UnDocked,
        Right_Initial,
        Right_Compact,
        Right_Regular,
        Right_Expanded,
        Right_UnDocked,
        Top_Initial,
        Top_Compact,
        Top_Regular,
        Top_Expanded,
        Top_UnDocked
    }
}
