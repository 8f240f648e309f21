/*
 * Builds the world map model from a server world dictionary and keeps it in daMap. createAreaInfo
 * merges sub-place data into the main area, place and route lists, deserializes them, and attaches
 * each place and route to its area by areaId. Background, world and character-place arrays are
 * stored alongside. updatePlaceFlag later switches area and place enable flags on from server
 * progress, and daAreaInfo answers lookups and sums events and notifications over its places and
 * routes. createAreaInfo has to run before the lookups, clearQuestCurrent or updatePlaceFlag give
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class daAreaInfo
{
    public int areaId;
    public string name;
    public int sx;
    public int sy;
    public string tex;
    public bool enable;
    public List<daPlaceInfo> places = new List<daPlaceInfo>();
    public List<daRouteInfo> routes = new List<daRouteInfo>();
    
	// JSONを取得後、DataManagerで設定を行う
	public int rank;
	public int open;
	public int worldId;
	public int xpos;
	public int ypos;
    public int icon;
	public int chara;

    // 制限中あるか
    public bool isCapped
    {
        // True when the player's level is below rank, or when open is negative or later than the
        // server time; for example rank 10 with level 9 is capped whatever open holds.
        get
        {
            if (DataManager.user.player.lv < rank ) return true;
            if(open < 0 || open > DataManager.getServerTime()) return true;
            return false;
        } 
    }
    /// <summary>
    /// Sum over every place and route of this area, 0 when it has none; notifications below is
    /// counted the same way.
    /// </summary>
    public int events
    {
        get
        {
            int count = 0;
            foreach (daPlaceInfo place in places)
            {
                count += place.events;
            }
            foreach (daRouteInfo route in routes)
            {
                count += route.events;
            }
            return count;
        }
    }

    public int notifications
    {
        get
        {
            int count = 0;
            foreach (daPlaceInfo place in places)
            {
                count += place.notifications;
            }
            foreach (daRouteInfo route in routes)
            {
                count += route.notifications;
            }
            return count;
        }
    }

	// 各placesにあるquestCurrentClear変数を空にする
	public void clearQuestCurrent() {
		foreach(daPlaceInfo place in places) {
			place.clearQuestCurrent();
		}
		foreach(daRouteInfo route in routes) {
			route.clearQuestCurrent();
		}
	}

	// Place(ID)が存在するか
	public bool isExistPlace( int placeId ) {
		return (getPlace( placeId) != null);
	}

    /// <summary>
    /// Returns the first place with that id in list order, or null; isExistPlace and getLandmarkPos
    /// both rely on it.
    /// </summary>
    public daPlaceInfo getPlace(int placeId)
    {
	    foreach (daPlaceInfo place in this.places)
	    {
		    if (place.placeId == placeId)
		    {
			    return place;
		    }
	    }
        return null;
    }

    // Placeの座標情報を返す
    public Vector3 getLandmarkPos(int placeId)
    {
        daPlaceInfo place = getPlace(placeId);
        if (place != null)
        {
            return place.getPos();
        }

        // An unknown placeId yields Vector3.zero, which callers cannot tell apart from a place
        // that really sits at the origin.
        return Vector3.zero;
    }

    // 導線クエスト情報を返す
    public daRouteInfo getRoute(int from, int to)
    {
	    // Routes match in either direction, so a route stored from 3 to 5 is returned for
	    // getRoute(5, 3); the first match in list order wins.
	    foreach (daRouteInfo route in routes)
	    {
		    if (route.from == from && route.to == to)
		    {
			    return route;
		    }

		    if (route.from == to && route.to == from)
		    {
			    return route;
		    }
	    }
        return null;
    }

    // エンジニア用デバッグ：各クエストの情報を表示
    public void debugInfo()
    {
        // Placeのクエスト情報を表示
        foreach (daPlaceInfo place in places)
        {
            place.debugInfo();
        }

        // 導線クエスト情報を表示
        foreach (daRouteInfo route in routes)
        {
            route.debugInfo();
        }
    }

};


public class daMap
{
    /// <summary>
    /// Deserialization target for one server entry in updatePlaceFlag: an area id and the ids of
    /// the places open in it.
    /// </summary>
    public class PlaceCurrent
    {
		public int area_id;
		public int[] place_id;

		public PlaceCurrent() {
			area_id = 0;
			place_id = null;
		}

    }
    /// <summary>
    /// Filled by createAreaInfo and emptied by clear; getAreaInfo, updatePlaceFlag, ClearProgress
    /// and clearQuestCurrent walk it.
    /// </summary>
    daAreaInfo[]    _areas      = null;
    daPlaceBGInfo[] _placeBG    = null;
    public Dictionary<string, int> _subAreaMapping; // <map_id, areaId>
	daWorldInfo[] _worlds = null;
	daCharaPlace[] _charaPlace = null;

	// 最後に宝箱GETしたルートの情報
	public ItemDetail lastRouteTreasure = null;
	

	public daMap()
    {
	}


	// クリア
	public void clear() {
		// Resets the loaded arrays and lastRouteTreasure; _subAreaMapping is not touched here.
		_areas = null;
		_placeBG = null;
		_worlds = null;
		_charaPlace = null;
		lastRouteTreasure = null;
	}

	/// <summary>
	/// (開発用)クエストの進行状況をリセット
	/// </summary>
	public void ClearProgress() {
		// Disables every area and place, then empties each place's and route's quest lists; it
		// expects createAreaInfo to have filled _areas.
		foreach (daAreaInfo areaInfo in _areas) {
			areaInfo.enable = false;
			foreach ( daPlaceInfo placeInfo in areaInfo.places ) {
				placeInfo.enable = false;
			}
		}

		clearQuestCurrent();
	}


    // All areas
    public daAreaInfo[] getAreas()
    {
        return _areas;
    }

	public daWorldInfo[] getWorlds() {
		return _worlds;
	}

	public daWorldInfo getWorldInfo(int worldId) {
		if( _worlds != null ) {
			for (int dt = 0; dt < _worlds.Length; dt++) {
				if (_worlds[dt].id == worldId) {
					return _worlds[dt];
				}
			}
		}
		return null;
	}

	public daCharaPlace[] getCharaPlaceList() {
		
		return _charaPlace;
	}

    // Get place background
    public daPlaceBGInfo getBgInfo(int bgID)
    {
        if ( _placeBG != null)
        {
            foreach (daPlaceBGInfo placeBG in _placeBG)
            {
                if (placeBG.id == bgID)
                {
                    return placeBG;
                }
            }
        }
        return null;
    }

	///--------------------------
	/// area
	
    public int areas
    {
        get { return getAreas().Length; } 
    }

    public daAreaInfo getAreaInfo( int idArea) {
        if ( _areas != null) {
			foreach (daAreaInfo areaInfo in _areas) {
				if( areaInfo.areaId == idArea) {
					return areaInfo;
				}
			}
		}
        return null;
    }

    /// <summary>
    /// Reads the area, place, sub_places, route, place_bg, world and chara_place lists from
    /// worldinfo, and each of these keys must be present. Sub-place data is appended into the
    /// caller's area, place and route lists themselves before they are deserialized.
    /// </summary>
    public void createAreaInfo(Dictionary<string, object> worldinfo)
    {
        List<object> area = worldinfo["area"] as List<object>;
        List<object> place = worldinfo["place"] as List<object>;
        List<object> subplaceInfo = worldinfo["sub_places"] as List<object>;

        List<object> route = worldinfo["route"] as List<object>;
        List<object> placeBg = worldinfo["place_bg"] as List<object>;

		List<object> world = worldinfo["world"] as List<object>;
		List<object> charaPlace = worldinfo["chara_place"] as List<object>;
		

        // Each sub_places element maps a map id to a dictionary whose area, places and routes
        // entries are merged into the main lists. When area holds an areaId, that map id is
        // recorded in _subAreaMapping, and a repeated map id overwrites the earlier entry.
        foreach(object subdata in subplaceInfo)
        {
            Dictionary<string, object> namedData = subdata as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> kvp in namedData)    // areaCn
            {
                Dictionary<string, object> areaData = kvp.Value as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> data in areaData) 
                {
                    if (data.Key == "area")
                    {
                        if (_subAreaMapping == null)
                        {
                            _subAreaMapping = new Dictionary<string, int>();
                        }
                        Dictionary<string, object> mapData = data.Value as Dictionary<string, object>;
                        if( mapData != null && mapData.ContainsKey("areaId") ) {
                            // The unboxing cast succeeds only when the stored value is a boxed
                            // int.
                            _subAreaMapping[kvp.Key] = (int)mapData["areaId"];
                        }
                        area.Add(data.Value);  
                    }
                    if (data.Key == "places")
                    {
                        place.AddRange(data.Value as List<object>);
                    }
                    if (data.Key == "routes")
                    {
                        route.AddRange(data.Value as List<object>);
                    }
                }
            }
        }

        _areas = MiniJSON.Json.ToObjectArray<daAreaInfo[]>(area);
        daPlaceInfo[] _places = MiniJSON.Json.ToObjectArray<daPlaceInfo[]>(place);
        daRouteInfo [] _routes = MiniJSON.Json.ToObjectArray<daRouteInfo[]>(route); 

        // Places and routes are attached to the area with the same areaId, and one whose areaId
        // matches no area is dropped. The scan costs areas times places plus areas times routes.
        foreach (daAreaInfo areaInfo in _areas)
        {
            foreach (daPlaceInfo placeInfo in _places)
            {
                if (areaInfo.areaId == placeInfo.areaId)
                {
                    areaInfo.places.Add(placeInfo);
                }
            }

            foreach (daRouteInfo routeInfo in _routes)
            {
                if (areaInfo.areaId == routeInfo.areaId)
                {
                    areaInfo.routes.Add(routeInfo);
                }
            }
        }

        // An empty place_bg, world or chara_place list leaves the matching field at its previous
        // value rather than clearing it.
        if (placeBg.Count > 0)
        {
            _placeBG = MiniJSON.Json.ToObjectArray<daPlaceBGInfo[]>(placeBg);
        }

		if (world.Count > 0) {
			_worlds = MiniJSON.Json.ToObjectArray<daWorldInfo[]>(world);
		}

		if (charaPlace.Count > 0) {
			_charaPlace = MiniJSON.Json.ToObjectArray<daCharaPlace[]>(charaPlace);
		}


    }

	/// <summary>
	/// エリア内すべてのPlace,Routeの配列にあるquestCurrentを空にする
	/// </summary>
	public void clearQuestCurrent() {
		foreach(daAreaInfo areaInfo in _areas) {
			areaInfo.clearQuestCurrent();
		}
	}

	/// <summary>
	/// サーバから受信したでplaceの情報をAreaInfoにセットする
	/// </summary>
	/// <param name="places">Server response.</param>
	public void updatePlaceFlag(List<object> places) {
		if( _areas == null ) {
			// 通常では起こらないはず
			DebugUtils.LogError(Text.Get("daMap_v2_780"));
			return;
		}

		// Each area uses the last entry carrying its area_id. Example: [{area_id:2,
		// place_id:[4,7]}] enables area 2 and its places 4 and 7, and an area with no entry keeps
		// its flags.
		PlaceCurrent[] current = MiniJSON.Json.ToObjectArray<PlaceCurrent[]>(places);
		foreach( daAreaInfo areainfo in _areas) {
			// areaidからplaceのみに割り当てる
			int idx = -1;
			for(int i = 0; i < current.Length; i++) {
				if( current[i].area_id == areainfo.areaId ) {
					idx = i;
				}
			}

			if( idx >= 0 ) {
				// An entry with an empty place_id list disables the area. Places are only ever
				// switched on here, so one already enabled stays enabled even when its id is
				// missing from the list.
				areainfo.enable = current[idx].place_id.Length > 0;
				foreach( daPlaceInfo pinfo in areainfo.places ) {
					if( pinfo.enable == false ) {
						pinfo.enable = (idx >= 0 && Enumerable.Contains(current[idx].place_id, pinfo.placeId));
					}
				}
			}
		}
	}
}
