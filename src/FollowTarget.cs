using UnityEngine;
using System.Collections;

public class FollowTarget : MonoBehaviour 
{
	//transform of objects that will come
	[SerializeField]
	private Transform _target;

	//proprty of target to change it at runtime
	public Transform target
	{
		get
		{
			return _target;
		}
		// Assigning restarts following; a null target stops it.
		set
		{
			_target = value;
			StopAllCoroutines();
			StartCoroutine(Follow());
		}
	}
	
	void Start() 
	{
		StartCoroutine(Follow());
	}
	
	IEnumerator Follow()
	{
		while(_target != null)
		{
			transform.position = _target.position;
			yield return null;
		}
	}
}
