using System;

/// <summary>
/// A deck card list as JSON: {"uuids":["a","b"],"ids":[12,12]}.
/// </summary>
[Serializable]
public class DeckData
{
    public string[] uuids;
    public uint[] ids;
}
