// The app's resource ids (R), as aapt would write them for the files under Resources.
namespace AndroidLookoutUI
{
    public partial class Resource
    {
        public partial class Color
        {
            public const int colorAccent = 0x7f040000;
        }

        public partial class Drawable
        {
            public const int lookoutIcon = 0x7f020000;
            public const int lowAlert_icon = 0x7f020001;
            public const int normal_icon = 0x7f020002;
            public const int settings_black = 0x7f020003;
            public const int triangleAlert_icon = 0x7f020004;
        }

        public partial class Id
        {
            public const int _115kvButton = 0x7f050000;
            public const int _138kvButton = 0x7f050001;
            public const int _15kvButton = 0x7f050002;
            public const int _230kvButton = 0x7f050003;
            public const int _25kvButton = 0x7f050004;
            public const int _345kvButton = 0x7f050005;
            public const int _35kvButton = 0x7f050006;
            public const int _4kvButton = 0x7f050007;
            public const int _500kvButton = 0x7f050008;
            public const int _69kvButton = 0x7f050009;
            public const int alertImageView = 0x7f05000a;
            public const int batteryTextView = 0x7f05000b;
            public const int globalOffButton = 0x7f05000c;
            public const int globalOnButton = 0x7f05000d;
            public const int levelTextView = 0x7f05000e;
            public const int lookoutListView = 0x7f05000f;
            public const int sensitivityLabel = 0x7f050010;
            public const int serialNumberTextView = 0x7f050011;
            public const int serialTextView = 0x7f050012;
            public const int signalStrengthLabel = 0x7f050013;
            public const int testTextView = 0x7f050014;
            public const int titleTextView = 0x7f050015;
            public const int triggerButton = 0x7f050016;
            public const int triggerTextview = 0x7f050017;
            public const int viewPager = 0x7f050018;
        }

        public partial class Layout
        {
            public const int connected = 0x7f030000;
            public const int device_data = 0x7f030001;
            public const int device_item_row = 0x7f030002;
            public const int device_list = 0x7f030003;
            public const int settings = 0x7f030004;
        }
    }
}
