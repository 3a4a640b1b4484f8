/*
 * Three modes; Idle is the zero default, followed by hour setting and minute setting.
 */
namespace IxneVia.Client.Core.ViewModels
{
    public enum eAlarmClockMode
    {
        Idle,
        HoursBeeingSet,
        MinutesBeeingSet
    }
}
