// Stand-in for the Android root namespace (Mono.Android): Manifest permission names and framework resource ids (values of framework-res).
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string Camera = "android.permission.CAMERA";
            public const string Internet = "android.permission.INTERNET";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed partial class Resource
    {
        public sealed class Id
        {
            public const int Button1 = 0x01020019, Button2 = 0x0102001a, Button3 = 0x0102001b;
            public const int Content = 0x01020002, Message = 0x0102000b, Title = 0x01020016;
            internal const int Hour = 0x0102030b, Minute = 0x0102030c; // framework-internal: the wheels of a spinner-mode TimePicker
        }

        public sealed class Attribute
        {
            public const int StateFocused = 0x0101009c, StateWindowFocused = 0x0101009d, StateEnabled = 0x0101009e, StateChecked = 0x010100a0;
            public const int StateSelected = 0x010100a1, StatePressed = 0x010100a7, StateActivated = 0x010102fe;
        }
    }
}
