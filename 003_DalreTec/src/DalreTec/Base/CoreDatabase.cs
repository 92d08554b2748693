/*
 * Describes a database schema in memory: a CoreDatabase holds CoreTables, and each table holds its
 * fields (name, type and size) and its indexes, which list field names. Constructing a
 * CoreDatabase always seeds two tables, "errors" and "parts", through AddTable, AddField and
 * AddIndex. Nothing here creates or touches a real database.
 */
using System;
using System.Collections.Generic;

namespace DalreTec.Base;

public sealed class AcField
{
	public string Name = "";

	public Type FieldType = typeof(object);

	public int Size;
}
public sealed class CoreIndex
{
	public string Name = "";

	public List<string> Fields = new List<string>();

	public bool Unique;

	public int FieldCount => Fields.Count;
}
public sealed class CoreTable
{
	public string Name = "";

	public List<AcField> Fields = new List<AcField>();

	public List<CoreIndex> Indices = new List<CoreIndex>();

	public int FieldCount => Fields.Count;

	public int IndexCount => Indices.Count;

	public AcField AddField(string name, Type type, int size)
	{
		AcField acField = new AcField
		{
			Name = name,
			FieldType = type,
			Size = size
		};
		Fields.Add(acField);
		return acField;
	}

	/// <summary>
	/// The field names are copied into a new list, so later changes to the caller's array do not
	/// affect the index. The names are not checked against this table's Fields.
	/// </summary>
	public CoreIndex AddIndex(string name, bool unique, params string[] fields)
	{
		CoreIndex coreIndex = new CoreIndex
		{
			Name = name,
			Unique = unique,
			Fields = new List<string>(fields)
		};
		Indices.Add(coreIndex);
		return coreIndex;
	}
}
public sealed class CoreDatabase
{
	public string Name;

	public List<CoreTable> Tables = new List<CoreTable>();

	/// <summary>
	/// Every new instance starts with the same two tables, and in each of them the "primary" index
	/// is unique on a single key field.
	/// </summary>
	public CoreDatabase(string name)
	{
		Name = name;
		CoreTable coreTable = AddTable("errors");
		coreTable.AddField("id", typeof(int), 4);
		coreTable.AddField("no", typeof(string), 8);
		coreTable.AddField("name", typeof(string), 240);
		coreTable.AddIndex("primary", unique: true, "id");
		coreTable.AddIndex("index", unique: true, "no");
		CoreTable coreTable2 = AddTable("parts");
		coreTable2.AddField("no", typeof(string), 20);
		coreTable2.AddField("name", typeof(string), 240);
		coreTable2.AddIndex("primary", unique: true, "no");
		coreTable2.AddIndex("name", unique: false, "name");
	}

	private CoreTable AddTable(string name)
	{
		CoreTable coreTable = new CoreTable
		{
			Name = name
		};
		Tables.Add(coreTable);
		return coreTable;
	}
}
