/// <summary>
/// Holds one integer constant, RENDERER, whose value is 1.
/// </summary>
public static class NetworkUser
{
    public const int RENDERER = 1;
}
