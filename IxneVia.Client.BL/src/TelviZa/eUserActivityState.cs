namespace TelviZa
{
    /// <summary>
    /// Activity states of a user; the values are implicit from 0.
    /// </summary>
    public enum eUserActivityState
    {
        Zombie,
        Interested,
        WeeklyActive,
        MonthlyActive,
        ZombiePastActive,
        // The name the active-user manager reads for the initial state, the settings' default.
        None = Zombie,
    }
}
