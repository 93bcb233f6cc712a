// Stand-in for XNA 3.1 (headless): namespaces the code imports but takes nothing from; one empty type each so the imports compile.
namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageContainer
    {
        private StorageContainer() { }
    }
}

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession
    {
        private NetworkSession() { }
    }
}

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    public interface IPackedVector
    {
    }
}
