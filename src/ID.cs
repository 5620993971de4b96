//не удалять и не менять
public enum ID
{
	None,
	GoblinMelee,
	GoblinRanged,
	Orc,
	Troll,


	/// <summary>
	/// Values 5 to 8 are unused; Crossbow and Ironclad follow as 10 and 11.
	/// </summary>
	Swordman = 9,
	Crossbow,
	Ironclad,
	//здесь цифры не браить
	HeroSwing = 12,
	Heal,
	Fireball,
	Rage,
	Quake,
	Bridge,
	Sheild,


	Magic_heal = 20,
	Magic_fireball,
	Magic_ground = 23,
	Magic_island,

	Champion_Combat = 25,
	Store_Gold = 26,
	Store_Wood = 27,
	Store_Stone = 28,
	Store_Iron = 29,
	Mine_Gold = 30,
	Mine_Wood = 31,
	Mine_Stone = 32,
	Mine_Iron = 33,
	SpellBook = 34,

	/// <summary>
	/// Stores run 35 to 38, and mines continue 39 to 42.
	/// </summary>
	StoreGold_Combat = 35,
	StoreWood_Combat,
	StoreStone_Combat,
	StoreIron_Combat,

	MineGold_Combat,
	MineWood_Combat,
	MineStone_Combat,
	MineIron_Combat,

	HumanCamp = 43,
	HeroCamp,
	/// <summary>
	/// Implicit values continue 46 to 55 through Portal, so Castle is 51 and Lab 52.
	/// </summary>
	Castle_Combat = 45,
	Lab_Combat,

	SpellBook_Combat,

	HumanCamp_Combat,
	HeroCamp_Combat,
	OrcCamp_Combat,

	Castle,
	Lab,

	Enchantress_Combat,
	Portal_Combat,
	Portal,

	Swordman_Hire = 61,
	Crossbow_Hire,
	Ironclad_Hire,


	//для  стройки стен
	Wall = 80,
	ArrowTower,
	Clanhall,
	Champion = 84,
	Enchantress,
	Hideout = 87,
	Mage = 93,
	Mage_Hire = 94,
	Scaffold = 95,
	SpawnEffect = 96,
	Shaman = 97,

	Decor1x1 = 107,
	Decor2x2 = 108,
	Worker = 109,

	HighLight = 110,

	DemonCamp_Combat = 111,
	Swordemon = 112,

	SpawnEffect_Small = 113,

	TowerArrow_Base = 114,

	FlameTower = 115,


	TowerFlame_Base = 116,

	/// <summary>
	/// These aliases share values 43, 55 and 34, so converting them to text may yield either name.
	/// </summary>
	Barracks = HumanCamp,
	Map = Portal,
	MageTower = SpellBook
};
