// Index into DataAccessor.friendCommand's { "accept", "release", "offer" }.
public enum FRIEND_OPERATION
{
	ACCEPT = 0,
	RELEASE = 1,
	OFFER = 2,
}
