/*
 * InferFromGenre is the default zero; the two explicit treatments follow.
 */
namespace IxneVia.BL.Interfaces.Games
{
    public enum eModifierStatus
    {
        InferFromGenre     = 0,
        TreatAsModifiers   = 1,
        TreatAsRegularKeys = 2
    }


}
