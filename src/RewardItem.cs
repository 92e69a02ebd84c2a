/*
 * Maps each reward type to the quantity it grants, so rewards are stored by type and turned into
 * amounts through one static lookup.
 */
using System;

public class RewardItem {

    public enum Type
    {
        None,
        Heart,
        EnergyTiny,
        EnergySmall,
        EnergyMedium,
        EnergyLarge,
        EnergyHuge,
        Boost1,
        Boost2,
        Boost3
    }

    /// <summary>
    /// None and any unlisted value give 0; energy amounts rise from 1 for EnergyTiny to 50 for
    /// EnergyHuge.
    /// </summary>
    static public int GetAmountForType ( Type aRewardType ) {
        switch ( aRewardType ) {
            case Type.Heart:        return 1;
            case Type.EnergyTiny:   return 1;
            case Type.EnergySmall:  return 2;
            case Type.EnergyMedium: return 10;
            case Type.EnergyLarge:  return 25;
            case Type.EnergyHuge:   return 50;
            case Type.Boost1:       return 1;
            case Type.Boost2:       return 1;
            case Type.Boost3:       return 1;
            default:                return 0;
        }
    }
}
