using UnityEngine;
using System;

[Serializable]
public class IsleTile
{
	public enum TileType {regular,enter,exit,mixed};
	/// <summary>
	/// Kept as 0 regular, 1 enter, 2 exit, 3 mixed; enum order matters if values are stored as
	/// numbers.
	/// </summary>
	public TileType	 type;//0 - Default, 1 - Enter, 2 - Exit, 3 - Default + Medium Steps.
	public GameObject tile;
	public int			sideLength;
}
