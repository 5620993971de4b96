/*
 * Adds an Invoke overload to MonoBehaviour that, after delay seconds, finds a public method by
 * name through reflection and calls it with options as its single argument, from a coroutine run
 * on that behaviour.
 */
using UnityEngine;
using System.Reflection;
using System.Collections;

namespace UnityEngine
{
	public static class ExtensionMethods
	{
		public static void Invoke(this MonoBehaviour behaviour, string method, object options, float delay)
		{
			behaviour.StartCoroutine(InvokeRoutine(behaviour, method, delay, options));
		}
		
		private static IEnumerator InvokeRoutine(this MonoBehaviour behaviour, string method, float delay, object options)
		{
			// With delay 0 or less the method runs at once, inside the StartCoroutine call.
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}
			
			var type = behaviour.GetType();
			
			MethodInfo methodInfo = type.GetMethod(method);
			
			methodInfo.Invoke(behaviour, new object[]{options});
			
			yield return null;
		}
	}
}
