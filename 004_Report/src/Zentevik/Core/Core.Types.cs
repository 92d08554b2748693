using System;

namespace Zentevik.Core
{
	#region Public_Enumerations

	/// <summary>
	/// Selects the orientation of the given view's vertical axis.
	/// </summary>
	public enum AxisConvention : int
	{
		/// <summary>
		/// Later members without an initializer take the previous value plus one, so acRightHand is
		/// 1.
		/// </summary>
		acLeftHand = 0,
		acRightHand,
	}

	/// <summary>
	/// Specifies a coordinate space in which to interpret an axis reference.
	/// </summary>
	public enum AxisSpace : int
	{
		acLocale,
		acGlobal,
	}

	/// <summary>
	/// Declares the precedence of day, month, and year tokens in an ambiguous numeric date.
	/// </summary>
	public enum DateOrder : int
	{
		/// <summary>
		/// Zero is the default, so an unset order reads "03/04/05" as month 3, day 4, year 5.
		/// </summary>
		doMDY = 0,
		doDMY,
		doYMD,
	}

	/// <summary>
	/// A JSON value type discriminator.
	/// </summary>
	public enum JsonType : int
	{
		jtUnknown = 0,
		jtNumber,
		jtString,
		jtBool,
		jtArray,
		jtObject,
	}

	/// <summary>
	/// Indicates the state of a grid sort-direction snapshot.
	/// </summary>
	public enum SortStatus : int
	{
		stNone = 0,
		stUp,
		stDown,
	}

	/// <summary>
	/// Bitwise combinations of world-space vector axes.
	/// </summary>
	[Flags]
	public enum VectorAxes : uint
	{
		/// <summary>
		/// Each bit equals 1 shifted left by the matching VectorAxis value: vaX 0 gives 1, vaZ 2
		/// gives 4.
		/// </summary>
		vaNone = 0x00000000,
		vaXBit = 0x00000001,
		vaYBit = 0x00000002,
		vaZBit = 0x00000004,
	}

	/// <summary>
	/// Identifies the world-space axis of a three-dimensional vector component.
	/// </summary>
	public enum VectorAxis : int
	{
		vaX = 0,
		vaY,
		vaZ,
	}

	#endregion

	#region Public_Structures

	/// <summary>
	/// An axis-aligned three-dimensional bounding box.
	/// </summary>
	public struct BoundingBox
	{
		#region Public_Fields

		public Float3 MinCorner;
		public Float3 MaxCorner;

		#endregion
	}

	/// <summary>
	/// An operating-system locally unique identifier value.
	/// </summary>
	public struct Luid
	{
		#region Public_Fields

		/// <summary>
		/// Unsigned low half and signed high half; the 64-bit value is (long)HighPart &lt;&lt; 32 |
		/// LowPart.
		/// </summary>
		public uint LowPart;
		public int HighPart;

		#endregion
	}

	/// <summary>
	/// A contiguous integer interval.
	/// </summary>
	public struct Range
	{
		#region Public_Fields

		public int Min;
		public int Max;

		#endregion
	}

	/// <summary>
	/// A contiguous single-precision floating-point interval.
	/// </summary>
	public struct RangeF
	{
		#region Public_Fields

		public float Min;
		public float Max;

		#endregion
	}

	#endregion
}
