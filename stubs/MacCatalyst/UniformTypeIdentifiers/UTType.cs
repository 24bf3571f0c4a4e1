// Stand-in for Apple's UniformTypeIdentifiers framework (UTType, UTTypes), for building and running the Mac
// Catalyst code on Linux.
namespace UniformTypeIdentifiers
{
    public class UTType
    {
        internal UTType(string identifier) { Identifier = identifier; }

        public string Identifier { get; }

        public override string ToString() => Identifier;
    }

    public static class UTTypes
    {
        /// <summary>Anything: a file, a folder, a link.</summary>
        public static UTType Item { get; } = new UTType("public.item");

        /// <summary>A folder or other directory.</summary>
        public static UTType Directory { get; } = new UTType("public.directory");
    }
}
