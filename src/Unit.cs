/*
 * Base unit holding static data and a saved profile. Serialize stores the data's ID in sID, and
 * Start calls Deserialize to look the data up again when it is missing. Setting level swaps in
 * that level's visual and copies the level into the profile.
 */
using UnityEngine;

public class Unit : MonoBehaviour
{
	public virtual IUnitData data { get { return _data; } set { _data = value; } }
	protected IUnitData _data = null;

	public virtual PUnit pData { get { return _pData; } set { _pData = value; } }
	protected PUnit _pData = null;

	public virtual int level
	{
		get
		{
			return idx + 1;
		}
		set
		{
			// Clamped to 1 through the max level; idx is level - 1, so level 3 reads
			// data.visual[2].
			value = Mathf.Clamp(value, 1, data.getMaxLevel());
			if (value == level) return;
			idx = value - 1;
			if (this != null && gameObject != null)
			{
				GameObject levelObj = data.visual[idx];
				Utils.copyObjects(gameObject, levelObj);
				Start();
			}
			if (pData != null) pData.level = level;
		}
	}

	[HideInInspector]
	public int idx;

	[SerializeField, HideInInspector]
	private int sID = -1;

	protected virtual void Awake()
	{

	}

	protected virtual void Start()
	{
		if (data == null && sID != -1)
		{
			Deserialize();
		}
	}

	protected virtual void createProfile()
	{
		_pData = new PUnit();
	}

	public virtual void saveProfile()
	{
		// The profile is created on first save, so loadProfile does nothing before one exists.
		if (pData == null) createProfile();
		if (data != null)
		{
			pData.id = data.getID();
			pData.level = level;
		}
	}

	public virtual void loadProfile()
	{
		if (pData != null && pData.level != level)
		{
			level = pData.level;
		}
	}

	public virtual void Deserialize()
	{
		data = Data.GetByID(sID) as IUnitData;
	}

	public virtual void Serialize()
	{
		if (data != null)
		{
			sID = data.getID();
		}
	}
}
