/*
 * Lists four responses: nothing, instant repair, or offered repair variants.
 */
namespace Ralbevel.Exceptions
{
    public enum ActionType
    {
        Nothing,
        InstantRepair,
        OfferRepair,
        OfferRepairAndOrUpdateFromBugreport
    }
}
