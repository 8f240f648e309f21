/*
 * Craftable weapon with its fragment requirement; remainingTime picks where the time comes from,
 * and status reads and writes through to req_fragment.
 */
using UnityEngine;

public class daCraftingWeapon 
{
	public int weapon_id;
	public int weapon_card_id;
	public daCraftingInfoReq req_fragment;
	public int[] req_card_list;

	public int remainingTime
	{
		get
		{
			
			// A nonzero card_idx means time comes from the matching crafting character, or 0 if
			// none is found; otherwise it is the requirement's remaining hours.
			if(req_fragment.card_idx != 0)
			{
				CraftingCharacter craft = DataManager.gameinfo.crafting.getCraftingCharacter(req_fragment.card_idx);
				if(craft != null)
				{
					return craft.remainingTime;
				}else{
					return 0;
				}
			}
			else {
				return req_fragment.getRemainingTimeInHours();
			}
		}
	}

	public int status
	{
		get 
		{
			return req_fragment.status;
		}
		set
		{
			req_fragment.status = value;
		}
	}
}
