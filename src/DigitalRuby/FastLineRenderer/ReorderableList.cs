using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.FastLineRenderer
{
	/// <summary>
	/// GameObject list
	/// </summary>

	[System.Serializable]
	public class ReorderableList_GameObject : ReorderableList<GameObject>
	{
	}

	/// <summary>
	/// Transform list
	/// </summary>

	[System.Serializable]
	public class ReorderableList_Transform : ReorderableList<Transform>
	{
	}

	/// <summary>
	/// Vector3 list
	/// </summary>

	[System.Serializable]
	public class ReorderableList_Vector3 : ReorderableList<Vector3>
	{
	}

	/// <summary>
	/// Rect list
	/// </summary>

	[System.Serializable]
	public class ReorderableList_Rect : ReorderableList<Rect>
	{
	}

	/// <summary>
	/// RectOffset list
	/// </summary>

	[System.Serializable]
	public class ReorderableList_RectOffset : ReorderableList<RectOffset>
	{
	}

	/// <summary>
	/// int list
	/// </summary>

	[System.Serializable]
	public class ReorderableList_Int : ReorderableList<int>
	{

	}

	/// <summary>
	/// float list
	/// </summary>

	[System.Serializable]
	public class ReorderableList_Float : ReorderableList<float>
	{
	}

	/// <summary>
	/// string list
	/// </summary>

	[System.Serializable]
	public class ReorderableList_String : ReorderableList<string>
	{
	}

	/// <summary>
	/// Each concrete list type above closes this generic class over one element type and adds
	/// nothing of its own.
	/// </summary>
	[System.Serializable]
	public class ReorderableList<T> : ReorderableListBase
	{
		/// <summary>
		/// Public field, so Unity serializes it; the elements are kept in the order they are
		/// stored.
		/// </summary>
		public List<T> List;
	}

	/// <summary>
	/// Empty non-generic base, so every list type shares one common type whatever its elements.
	/// </summary>
	[System.Serializable]
	public class ReorderableListBase
	{
	}
}
