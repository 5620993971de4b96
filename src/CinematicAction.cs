/// <summary>
/// Values are implicit from 0, so inserting a member renumbers the ones after it.
/// </summary>
public enum CinematicAction
{
	appear,
	walk,
	jump,
	face,
	attack,
	die,
	hide,
	side

};
