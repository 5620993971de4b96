/// <summary>
/// City building with no behaviour of its own beyond CityBuilding.
/// </summary>
public class Portal : CityBuilding
{

}
