// Text language; the names match the columns of localtextV2.csv.
public enum Language
{
	ENGLISH = 0,
	FRENCH,
	GERMAN,
	JAPANESE,
	Kr,
}
