// One row of Constants._battleBGMList: the battle music of a BGM id (battle data "bgm").
public struct sBattleBGM
{
	public int		_bgmID;
	public string	_mainIntro;
	public string	_mainLoop;
	public string	_bossIntro;
	public string	_bossLoop;
	public string	_raidIntro;
	public string	_raidLoop;
}
