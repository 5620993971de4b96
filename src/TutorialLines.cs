public enum TutorialLines
{
	pay=-2,
	none = -1,

	/// <summary>
	/// The default value 0 is buildAltar, not none; defTutor comes out as 4.
	/// </summary>
	buildAltar,//построить алтарь
	buildGold = 1,//добавить лимит голда
	hireUnits = 2,//нанять солдат
	usePortal = 3,//воспользоваться порталом (для AI)
	defTutor,//это действия игрока в первом тьюторе
}
