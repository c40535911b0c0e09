/*
 * Extension methods that compare two arrays element by element, and two Transforms by their local
 * pose.
 */
using System;
using UnityEngine;

public static class StaticFunc
{
	public static bool IsEqual(this byte[] b1, byte[] b2)
	{
		// Arrays of different lengths return false at once, and two empty arrays are equal. A null
		// array on either side throws a NullReferenceException when its Length is read.
		if(b1.Length != b2.Length)
			return false;

		for(int i = 0;i < b1.Length;++i)
		{
			if(b1[i] != b2[i])
				return false;
		}

		return true;
	}

	public static bool IsEqual(this char[] b1, char[] b2)
	{
		if(b1.Length != b2.Length)
			return false;

		for(int i = 0;i < b1.Length;++i)
		{
			if(b1[i] != b2[i])
				return false;
		}

		return true;
	}
	
	public static bool IsEqual(this short[] b1, short[] b2)
	{
		if(b1.Length != b2.Length)
			return false;

		for(int i = 0;i < b1.Length;++i)
		{
			if(b1[i] != b2[i])
				return false;
		}

		return true;
	}

	public static bool IsEqual(this ushort[] b1, ushort[] b2)
	{
		if(b1.Length != b2.Length)
			return false;

		for(int i = 0;i < b1.Length;++i)
		{
			if(b1[i] != b2[i])
				return false;
		}

		return true;
	}
	
	public static bool IsEqual(this Transform t1,Transform t2)
	{
		// Only local position and rotation are compared, so scale and world-space placement are
		// ignored. Vector3.Equals and Quaternion.Equals compare components exactly, not
		// approximately.
		return t1.localPosition.Equals(t2.localPosition) && t1.localRotation.Equals(t2.localRotation);
	}
}
