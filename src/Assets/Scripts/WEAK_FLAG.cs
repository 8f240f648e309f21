// Bit numbers of charaParameter.weakflag (Constants.GetWeakFlag).
public enum WEAK_FLAG
{
	FIRE,
	ICE,
}
