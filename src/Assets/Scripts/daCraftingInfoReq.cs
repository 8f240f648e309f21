/*
 * Requirement and progress record for one crafting job, with helpers that turn second counts into
 * whole hours, rounded up.
 */
using UnityEngine;

public class daCraftingInfoReq
{
    public int item_id;
    public int count;
    public int status;
    public int card_id;
    public long card_idx;
    public int remaining_time;
    public int craft_time;
    public int base_crafting_time;
    
    
    //actual hour displayed
    public int getCurrentCraftTimeInHours() {
        // Rounds up, so 3601 seconds gives 2 and 0 gives 0.
        float timeinSec = (float)craft_time;
        float timeinHours =timeinSec / 3600.0f;
        return Mathf.CeilToInt(timeinHours);
    }

    public int getRemainingTimeInHours() {
        float timeinSec = (float)remaining_time;
        float timeinHours = timeinSec / 3600.0f;
        return Mathf.CeilToInt(timeinHours);
    }
}
