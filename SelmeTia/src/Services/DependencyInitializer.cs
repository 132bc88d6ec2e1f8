namespace SelmeTia.Services
{
    /// <summary>
    ///     Imported with <c>using static</c> by the services; the dependencies themselves are registered in <see cref="DI.Container"/>.
    /// </summary>
    public static class DependencyInitializer
    {
    }
}
