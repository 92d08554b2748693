/*
 * Small value types and enums shared across the core: axis conventions and an axis bit mask, a
 * bounding box made of two Float3 corners, integer and float ranges, date-part order, sort status,
 * JSON element kinds and an ID split into low and high parts.
 */
using System;

namespace Zentevik.Core;

#region Geometry

public enum AxisConvention { acLeftHand, acRightHand }

public enum AxisSpace { acLocale, acGlobal }

/// <summary>Achsen als Bitmaske</summary>
[Flags] public enum VectorAxes : uint { vaNone = 0, vaXBit = 1, vaYBit = 2, vaZBit = 4 }

/// <summary>Einzelne Achse</summary>
public enum VectorAxis { vaX, vaY, vaZ }

public struct BoundingBox { public Float3 MinCorner; public Float3 MaxCorner; }

/// <summary>
/// Plain fields; nothing keeps Min at or below Max.
/// </summary>
public struct Range { public int Min; public int Max; }

public struct RangeF { public float Min; public float Max; }
#endregion

#region Shell

/// <summary>Reihenfolge der Datumsbestandteile</summary>
public enum DateOrder { doMDY, doDMY, doYMD }

public enum SortStatus { stNone, stUp, stDown }
#endregion

#region JSON

/// <summary>Typ eines JSON-Elements</summary>
public enum JsonType { jtUnknown, jtNumber, jtString, jtBool, jtArray, jtObject }
#endregion

#region Luid

/// <summary>Luid - eindeutige lokale ID</summary>
public struct Luid { public uint LowPart; public int HighPart; }
#endregion
