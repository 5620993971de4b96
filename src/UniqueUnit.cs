/*
 * Keeps a profile for each placed object: Serialize fixes pID once, and Deserialize finds the
 * PUniqueUnit with that ID, or makes and fills one through saveProfile.
 */
using UnityEngine;
public class UniqueUnit : Unit
{
    public PUniqueUnit pData { get { return _pData as PUniqueUnit; } }

    [SerializeField, HideInInspector] protected int pID;

    protected override void createProfile()
    {
        _pData = new PUniqueUnit();
    }

    public override void saveProfile()
    {
        base.saveProfile();
        pData.instanceID = pID;
        pData.sceneName = Application.loadedLevelName;
        pData.unit = this;
    }

    public override void loadProfile()
    {
        base.loadProfile();
    }

    public override void Deserialize()
    {
        base.Deserialize();
        _pData = PItem.GetAll<PUniqueUnit>().Find(x => x.instanceID == pID);
        if (pData != null) pData.unit = this;
        else saveProfile();
    }

    public override void Serialize()
    {
        base.Serialize();
        // Zero means unset; once taken from GetInstanceID the serialized value is kept, so later
        // instance IDs never replace it.
        if (pID == 0) pID = GetInstanceID();
    }
}
