using System;

/// <summary>
/// An imported deck as JSON: a name and its card ids.
/// </summary>
[Serializable]
public class DeckDataName
{
    public string name;
    public uint[] ids;
}
