using UnityEngine;

/// <summary>
/// Has no behaviour; its Start and Update are empty.
/// </summary>
public class CloudIcon : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
        
	}
	
	// Update is called once per frame
	void Update()
	{

	}


}
