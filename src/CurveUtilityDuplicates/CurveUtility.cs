/*
 * Runs a function every frame for as long as a condition holds, then optionally a last function,
 * as a coroutine on the given host.
 */
using UnityEngine;
using System.Collections;

namespace CurveUtilityDuplicates
{
	public static class CurveUtility
	{
		/// <summary>
		/// Each frame: while bangFunc() returns true, func() runs.
		/// </summary>
		public static void DoFuncUntilBangFunc(EmptyVoid func, EmptyBool bangFunc, MonoBehaviour host)
		{
			host.StartCoroutine(FuncUntilBangFunc(func, bangFunc, null));
		}

		/// <summary>
		/// As DoFuncUntilBangFunc, then thenFunc() runs once when bangFunc() has returned false.
		/// </summary>
		public static void DoFuncUntilBangFuncThenFunc(EmptyVoid func, EmptyBool bangFunc, EmptyVoid thenFunc, MonoBehaviour host)
		{
			host.StartCoroutine(FuncUntilBangFunc(func, bangFunc, thenFunc));
		}

		static IEnumerator FuncUntilBangFunc(EmptyVoid func, EmptyBool bangFunc, EmptyVoid thenFunc)
		{
			while (bangFunc())
			{
				func();
				yield return null;
			}
			if (thenFunc != null)
				thenFunc();
		}
	}
}
