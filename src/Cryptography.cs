/// <summary>
/// Empty; only named by a "using static" directive.
/// </summary>
public static class Cryptography
{
}
