/// <summary>
/// Maps a character id to the id of the character it is a variant of (samechara of the charainfo master).
/// </summary>
public class sameCharacter
{
	public int	cid;
	public int	src_cid;
}
