/// <summary>
/// Defines three entity kinds, numbered 0 to 2 in declaration order.
/// </summary>
public enum EntityTypes
{
	Simple, Complex, Substate

};
