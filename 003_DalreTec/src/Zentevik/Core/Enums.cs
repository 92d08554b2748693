/*
 * Vector axes, their bit flags and sort states.
 */
namespace Zentevik.Core
{
	public enum VectorAxis { vaX, vaY, vaZ }
	/// <summary>
	/// Each bit shifts 1 by the axis index: vaXBit is 1, vaYBit 2, vaZBit 4, so axes combine with
	/// bitwise OR.
	/// </summary>
	[System.Flags] public enum VectorAxes : uint { vaNone = 0, vaXBit = 1u << (int)VectorAxis.vaX, vaYBit = 1u << (int)VectorAxis.vaY, vaZBit = 1u << (int)VectorAxis.vaZ }
	public enum SortStatus { stNone, stUp, stDown }
}
