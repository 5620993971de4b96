/// <summary>
/// Lists resource kinds; None is 0, so a default value means no resource.
/// </summary>
public enum ResourceType
{
	None, Wood, Stone, Iron, Gold, Gem, Token,
}
