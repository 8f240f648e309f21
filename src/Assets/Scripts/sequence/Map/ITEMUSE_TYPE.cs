// What is spent to recover AP/BP or to continue (sent as "type=" to the server).
public enum ITEMUSE_TYPE
{
	USE_SOUL_STONE = 0,
	USE_ITEM = 1,
	USE_STONE = USE_SOUL_STONE,
}
