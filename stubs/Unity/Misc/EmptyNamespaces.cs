// Stand-in for packages and engine parts that the scripts import but never use: their namespaces only.
// A namespace with no type is not written into the assembly, so each holds one internal marker type.
namespace Michsky.MUIP { internal static class NamespaceMarker { } }
namespace AOT { internal static class NamespaceMarker { } }
namespace UnityEngine.UIElements { internal static class NamespaceMarker { } }
namespace UnityEngine.SocialPlatforms { internal static class NamespaceMarker { } }
namespace UnityEngine.Animations { internal static class NamespaceMarker { } }
namespace Cirrus { internal static class NamespaceMarker { } }
namespace Blockchain.ECDSA { internal static class NamespaceMarker { } }
