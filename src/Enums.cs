// The game's small enums. Values named by the code; the order is the one the code relies on.

/// <summary>
/// Side of an island or tile: (int)side / 2 is the axis (0 x, 1 z), (int)side % 2 the positive end.
/// </summary>
public enum AttachSide { xNeg, xPos, zNeg, zPos }

public enum AltarState { off, on, empty, unactive }

public enum SpawnType { None, Magic, Barracks, Hero }

/// <summary>
/// Attackers is the default: what the player spawns or brings (boats, the town in a defence) fights
/// the Defenders; Furniture takes no part.
/// </summary>
public enum UnitTeam { Attackers, Defenders, Furniture }

public enum UnitGroup { Soldier, Loot }

/// <summary>
/// Shop tab of a building.
/// </summary>
public enum Category { Army, Economy }

public enum DialogTail { none, left, right, LowerLeft, LowerRight }

public enum FloatingElementMode { WorldSpace, ScreenSpace }

/// <summary>
/// Look of a generated island; explore maps pick one of the first four, battle islands are military.
/// </summary>
public enum IslandStyle { normal, military_ruins, village, village_ruins, military }

public enum IslandClass { normal, key_self, key_holder, key_hidden }

public enum UnitType { }

public enum UnitRole { }

public enum UnitProp { }

public enum BankSticker { None }

/// <summary>
/// Two-bit mask of a wall's neighbours (0..3); the sprite index adds 4 per level.
/// </summary>
public enum WallOrient { }

/// <summary>
/// How many particles an effect emits.
/// </summary>
public enum EmissionControl { One, Two, Three, Few, Several, Many }
