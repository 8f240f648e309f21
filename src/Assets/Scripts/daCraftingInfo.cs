/*
 * Holds crafting settings: the craftable weapons and two modifiers that shorten the base craft
 * time. GetCraftingTime turns rarity and level into a percentage cut. The three lookups scan
 * weapons and return the first match or null.
 */
using UnityEngine;

public class daCraftingInfo 
{
    public daCraftingWeapon[] weapons;
    public float lvlModifier;
    public float rarityModifier;
    public int lastCheckedTime;

    /// <summary>
    /// The percentage cut is rarity times rarityModifier plus level times lvlModifier, rounded up
    /// to a whole number. With rarity 3, rarityModifier 2, level 10 and lvlModifier 0.5, the cut is
    /// 11 percent, so a base of 3600 gives 3204. There is no clamp, so a cut above 100 gives a
    /// negative time.
    /// </summary>
    public int GetCraftingTime(int charaLv, int charaRarity, int baseTime)
    {
        float denom = ((float)charaRarity * this.rarityModifier) + ((float)charaLv * this.lvlModifier);
        float denomDecimal = denom / 100.0f;
        float computedTime = (float)baseTime * (1f - denomDecimal);
        
        return Mathf.CeilToInt(computedTime);
    }

    public daCraftingWeapon GetWeaponByWeaponID(int weaponID)
    {
        // Returns the first weapon with this id, or null if none matches.
        foreach (daCraftingWeapon weaponCraft in this.weapons)
        {
            if (weaponCraft.weapon_id == weaponID)
            {
                return weaponCraft;
            }
        }
        return null;
    }
    
    public daCraftingWeapon GetWeaponByCraftID(long craftID)
    {
        foreach (daCraftingWeapon weaponCraft in this.weapons)
        {
            // Matches against the fragment requirement's card_idx, not the weapon's own ids.
            if (weaponCraft.req_fragment.card_idx == craftID)
            {
                return weaponCraft;
            }
        }
        return null;
    }

    public daCraftingWeapon GetWeaponByItemID(int itemID)
    {
        foreach (daCraftingWeapon weaponCraft in this.weapons)
        {
            if (weaponCraft.req_fragment.item_id == itemID)
            {
                return weaponCraft;
            }
        }
        return null;
    }
}
