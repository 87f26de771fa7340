/// <summary>
/// Holds one ApplicationConfiguration in a static field shared by the whole process.
/// </summary>
public static class AssemblyApplicationData
{
    public static ApplicationConfiguration config;
}
