// Stands in for plug-ins the code only imports and never uses a type of: SimpleJSON, SimpleFirebaseUnity
// (+ MiniJSON) and DanMiller.DiffMatchPatch. Empty namespaces, so the using directives resolve.
namespace SimpleJSON { internal static class NamespaceMarker { } }
namespace SimpleFirebaseUnity { internal static class NamespaceMarker { } }
namespace SimpleFirebaseUnity.MiniJSON { internal static class NamespaceMarker { } }
namespace DanMiller.DiffMatchPatch { internal static class NamespaceMarker { } }
