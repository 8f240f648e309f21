// Kind of a place on the area map (daPlaceInfo.placeType).
public enum PlaceType
{
	Landmark = 0,
	Blacksmith,
	BlacksmithQuest,
	Arena,
	GauntletStart,
	GauntletLandmark,
	GauntletOpponent,
	GauntletTreasure,
}
