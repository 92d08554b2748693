/*
 * Plain enums and value structs with public fields and no behaviour; each struct's members start
 * at their default values, such as zero for Range and RangeF.
 */
using System;
namespace Zentevik.Core;

public enum AxisConvention
{
	acLeftHand,
	acRightHand
}
public enum AxisSpace
{
	acLocale,
	acGlobal
}
public struct BoundingBox
{
	public Float3 MinCorner;

	public Float3 MaxCorner;
}
public enum DateOrder
{
	doMDY,
	doDMY,
	doYMD
}

public enum JsonType
{
	jtUnknown,
	jtNumber,
	jtString,
	jtBool,
	jtArray,
	jtObject
}

public struct Luid
{
	public uint LowPart;

	public int HighPart;
}
public struct Range
{
	public int Min;

	public int Max;
}
public struct RangeF
{
	public float Min;

	public float Max;
}
