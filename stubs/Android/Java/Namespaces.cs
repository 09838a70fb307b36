// Stand-in for namespaces the code imports where no type of theirs is used yet (Mono.Android, AndroidX, Material, Facebook); later issues add their types.
namespace Java.Net { internal static class NamespaceAnchor { } }
namespace Java.Nio { internal static class NamespaceAnchor { } }
namespace Java.Security { internal static class NamespaceAnchor { } }
namespace Java.Util { internal static class NamespaceAnchor { } }
namespace Java.Interop { internal static class NamespaceAnchor { } }
namespace Android.Hardware { internal static class NamespaceAnchor { } }
namespace Android.Telephony { internal static class NamespaceAnchor { } }
namespace Android.Text.Method { internal static class NamespaceAnchor { } }
namespace Android.Text.Style { internal static class NamespaceAnchor { } }
namespace Google.Android.Material.Dialog { internal static class NamespaceAnchor { } }
namespace Android.Media { internal static class NamespaceAnchor { } }
namespace Android.Webkit { internal static class NamespaceAnchor { } }
namespace AndroidX.CardView.Widget { internal static class NamespaceAnchor { } }
namespace Xamarin.Facebook.Login.Widget { internal static class NamespaceAnchor { } }
