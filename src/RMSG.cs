using System;

/// <summary>
/// One recorded game message of a replay; msgId is the MSGID name.
/// </summary>
[Serializable]
public class RMSG
{
    public string msgId;
    public string args;
}
