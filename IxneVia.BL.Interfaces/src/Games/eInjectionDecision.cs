/*
 * DontInject and its alias NonInjectable are -1, None is 0, and Inject is 1.
 */
namespace IxneVia.BL.Interfaces.Games
{
    public enum eInjectionDecision
    {
        DontInject = -1,
        None,
        Inject,
        NonInjectable = DontInject
    }
}
