// The program's classes share static state (folders, loggers, the running app): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace zentaLio.Tests
{
    static class EntryAssembly
    {
        /// <summary>The program's folders (AppliCommonUtility) are fixed on first use through ThunkMethods: whichever test comes first, they are the program's own.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Set() => System.Reflection.Assembly.SetEntryAssembly(typeof(zentaLio.App).Assembly);
    }
}
