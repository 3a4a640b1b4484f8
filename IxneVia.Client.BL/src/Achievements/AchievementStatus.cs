/*
 * Lists the three lifecycle states an achievement can be in.
 */
namespace IxneVia.Client.BL.Achievements
{
    public enum AchievementStatus
    {
        CommingSoon,
        Available,
        Expired,
    }
}
