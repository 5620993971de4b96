/// <summary>
/// City building typed to MageTowerData, with a PMageTower profile created in createProfile.
/// </summary>
public class MageTower : CityBuilding
{
    public MageTowerData data
    {
        get { return _data as MageTowerData; }
    }

    public PMageTower pData
    {
        get { return _pData as PMageTower; }
    }

    protected override void createProfile()
    {
        _pData = new PMageTower();
    }
}
