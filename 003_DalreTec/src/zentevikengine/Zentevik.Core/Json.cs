namespace Zentevik.Core;

public class JsonArray : List<Json>
{
    public JsonArray()
    {

    }

    public JsonArray(params object[] Value)
    {
        for (int Index = 0; Index < Value.Length; Index++)
            Add(new Json(Value[Index]));
    }
}

public class JsonObject
{
    public int Count => FKeys.Count;

    public string this[int Index] => FKeys[Index];

    public Json Objects(int Index) => FValues[Index];

    public void AddObject(string Key, Json Value)
    {
        FKeys.Add(Key);
        FValues.Add(Value);
        FIndex.TryAdd(Key, FKeys.Count - 1);
    }

    // Index för snabb uppslagning av nycklar (skiftlägesokänslig).
    private readonly List<string> FKeys = new();
    private readonly List<Json> FValues = new();
    private readonly Dictionary<string, int> FIndex = new(StringComparer.OrdinalIgnoreCase);

    public int IndexOf(string Key)
    {
        return FIndex.TryGetValue(Key, out var Index) ? Index : -1;
    }

    public bool TryGetValue(string Key, out Json Json)
    {
        int Index = IndexOf(Key);
        var Found = Index >= 0;
        Json = Found ? FValues[Index] : null;
        return Found;
    }
}
