/// <summary>
/// Lists building, mine, store, defence, scenery and resource kinds, numbered from zero in
/// declaration order.
/// </summary>
public enum EntityList
{

	Castle,
	Lab,
	Archmage,
	House,
	Mine_wood,
	Mine_stone,
	Mine_iron,
	Store_gold,
	Store_wood,
	Store_stone,
	Store_iron,
	Tower,
	Wall,
	Tree,
	Bush,
	Strump,
	Beam,
	Rocks,
	Gold,
	Wood,
	Stone,
	Iron

};
