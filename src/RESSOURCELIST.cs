using System;

/// <summary>
/// An amount of one resource. A struct: callers copy, modify and write entries back.
/// </summary>
[Serializable]
public struct RESSOURCELIST
{
    public RESSOURCE type;
    public int multiplier;
    public bool wildcard;
}
