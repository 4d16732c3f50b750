// Stand-in for engine namespaces the game's scripts import but from which they use no type.
namespace UnityEngine.Networking { internal static class NamespaceMarker { } }
namespace UnityEngine.Serialization { internal static class NamespaceMarker { } }
namespace UnityEngine.U2D { internal static class NamespaceMarker { } }
namespace UnityEngine.Profiling { internal static class NamespaceMarker { } }
