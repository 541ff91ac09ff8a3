/*
 * Shared helpers used all over the game: delayed calls, layers, bounds, destruction that works in
 * and out of play mode, triangle frames, segment distances, hashes, dates and the pool reset.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

public static class Utility
{
	public delegate void EmptyVoid();

	/// <summary>
	/// Same shape as JSONObject.GetFieldResponse: a callback that takes one JSON object.
	/// </summary>
	public delegate void JSONObjectVoid(JSONObject obj);

	/// <summary>
	/// Closest points of two segments: a lies on the first segment, b on the second.
	/// </summary>
	public struct Vector3Pair
	{
		public Vector3 a;
		public Vector3 b;

		public Vector3Pair(Vector3 a, Vector3 b)
		{
			this.a = a;
			this.b = b;
		}
	}

	/// <summary>
	/// Runs the coroutines of DelayFunction; made on first use in a level and gone with it.
	/// </summary>
	class DelayHost : MonoBehaviour {}

	static DelayHost delayHost;

	static DelayHost Host
	{
		get
		{
			if (delayHost == null)
				delayHost = new GameObject("Utility delay host").AddComponent<DelayHost>();
			return delayHost;
		}
	}

	/// <summary>
	/// Calls function after seconds have passed (game time); float.Epsilon waits for the next frame. A call
	/// still waiting when its level is left is dropped with it.
	/// </summary>
	public static void DelayFunction(float seconds, EmptyVoid function)
	{
		Host.StartCoroutine(DelayRoutine(seconds, function));
	}

	static IEnumerator DelayRoutine(float seconds, EmptyVoid function)
	{
		if (seconds <= float.Epsilon)
			yield return null;
		else
			yield return new WaitForSeconds(seconds);
		function();
	}

	public static void SetLayerRecursively(GameObject g, int layer)
	{
		PropData.SetLayerRecursively(g, layer);
	}

	/// <summary>
	/// Union of the renderer bounds of t and everything below it. Inactive objects and objects
	/// tagged ExcludeFromMetaBounds are left out together with their children. With no renderer
	/// the result is an empty box at t's position.
	/// </summary>
	public static Bounds MetaBounds(Transform t)
	{
		Bounds bounds = new Bounds(t.position, Vector3.zero);
		bool found = false;
		AddMetaBounds(t, ref bounds, ref found);
		return bounds;
	}

	static void AddMetaBounds(Transform t, ref Bounds bounds, ref bool found)
	{
		if (!t.gameObject.activeSelf || t.CompareTag(LayerNames.EXLUDE_FROM_METABOUNDS_TAG))
			return;
		Renderer r = t.renderer;
		if (r != null)
		{
			if (found)
				bounds.Encapsulate(r.bounds);
			else
				bounds = r.bounds;
			found = true;
		}
		foreach (Transform child in t)
			AddMetaBounds(child, ref bounds, ref found);
	}

	/// <summary>
	/// Destroy in play mode, DestroyImmediate in the editor.
	/// </summary>
	public static void OmniDestroy(UnityEngine.Object obj)
	{
		if (Application.isPlaying)
			UnityEngine.Object.Destroy(obj);
		else
			UnityEngine.Object.DestroyImmediate(obj);
	}

	/// <summary>
	/// The frame of a triangle: origin at points[0], forward along points[0]→points[1], up along the
	/// triangle's normal (forward × (points[2] − points[0])), unit scale. rotation is that frame's
	/// rotation.
	/// </summary>
	public static Matrix4x4 TriMatrix(Vector3[] points, out Quaternion rotation)
	{
		Vector3 forward = points[1] - points[0];
		Vector3 up = Vector3.Cross(forward, points[2] - points[0]);
		rotation = Quaternion.LookRotation(forward, up);
		return Matrix4x4.TRS(points[0], rotation, Vector3.one);
	}

	/// <summary>
	/// Closest points between segment a0-a1 and segment b0-b1.
	/// </summary>
	public static Vector3Pair Dist3DSegToSeg(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1)
	{
		const float small = 0.00000001f;
		Vector3 u = a1 - a0;
		Vector3 v = b1 - b0;
		Vector3 w = a0 - b0;
		float a = Vector3.Dot(u, u);
		float b = Vector3.Dot(u, v);
		float c = Vector3.Dot(v, v);
		float d = Vector3.Dot(u, w);
		float e = Vector3.Dot(v, w);
		float D = a * c - b * b;
		float sN, sD = D;
		float tN, tD = D;

		if (D < small)
		{
			// parallel (or a point): take the start of the first segment
			sN = 0f;
			sD = 1f;
			tN = e;
			tD = c;
		}
		else
		{
			sN = b * e - c * d;
			tN = a * e - b * d;
			if (sN < 0f)
			{
				sN = 0f;
				tN = e;
				tD = c;
			}
			else if (sN > sD)
			{
				sN = sD;
				tN = e + b;
				tD = c;
			}
		}

		if (tN < 0f)
		{
			tN = 0f;
			if (-d < 0f)
				sN = 0f;
			else if (-d > a)
				sN = sD;
			else
			{
				sN = -d;
				sD = a;
			}
		}
		else if (tN > tD)
		{
			tN = tD;
			if (-d + b < 0f)
				sN = 0f;
			else if (-d + b > a)
				sN = sD;
			else
			{
				sN = -d + b;
				sD = a;
			}
		}

		float sc = Mathf.Abs(sN) < small ? 0f : sN / sD;
		float tc = Mathf.Abs(tN) < small ? 0f : tN / tD;
		return new Vector3Pair(a0 + sc * u, b0 + tc * v);
	}

	public static float Vector3Max(Vector3 v)
	{
		return Mathf.Max(v.x, Mathf.Max(v.y, v.z));
	}

	public static void XORSwap(ref int a, ref int b)
	{
		a ^= b;
		b ^= a;
		a ^= b;
	}

	public static void SetAlpha(Material material, float alpha)
	{
		Color color = material.color;
		color.a = alpha;
		material.color = color;
	}

	/// <summary>
	/// Empties the pools of the track-building pieces (vertices, loops, triangles, render
	/// vertices, renderers).
	/// </summary>
	public static void ClearAllPools()
	{
		SVertex.ClearPool();
		SLoop.ClearPool();
		STri.ClearPool();
		SRenderVert.ClearPool();
		SRenderer.ClearPool();
	}

	/// <summary>
	/// Lower-case hex of the MD5 hash of the text's UTF-8 bytes.
	/// </summary>
	public static string MD5String(string text)
	{
		using (MD5 md5 = MD5.Create())
			return HexString(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
	}

	/// <summary>
	/// Lower-case hex of the SHA1 hash of the text's UTF-8 bytes.
	/// </summary>
	public static string SHA1String(string text)
	{
		using (SHA1 sha1 = SHA1.Create())
			return HexString(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)));
	}

	static string HexString(byte[] bytes)
	{
		StringBuilder sb = new StringBuilder(bytes.Length * 2);
		foreach (byte b in bytes)
			sb.Append(b.ToString("x2"));
		return sb.ToString();
	}

	/// <summary>
	/// Short date and time for display, e.g. "2014-03-07 16:05".
	/// </summary>
	public static string DateTimeFormat(DateTime time)
	{
		return time.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Milliseconds since 1970-01-01 UTC (a Java time stamp) to a UTC DateTime.
	/// </summary>
	public static DateTime JavaTimeStampToDateTime(double milliseconds)
	{
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
	}
}
