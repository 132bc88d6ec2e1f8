// Stands in for Xamarin's Android.Resource: the framework's resource ids (android.R.*) with Android's real values.
namespace Android
{
    public sealed partial class Resource
    {
        public sealed partial class Animation
        {
            public const int FadeIn = 0x010a0000;
            public const int FadeOut = 0x010a0001;
            public const int SlideInLeft = 0x010a0002;
            public const int SlideOutRight = 0x010a0003;
        }

        public sealed partial class Animator
        {
            public const int FadeIn = 0x010b0000;
            public const int FadeOut = 0x010b0001;
        }

        public sealed partial class Attribute
        {
            public const int StateFocused = 0x0101009c;
        }

        public sealed partial class Color
        {
            public const int Black = 0x0106000c;
            public const int Transparent = 0x0106000d;
            public const int White = 0x0106000b;
        }

        public sealed partial class Drawable
        {
            public const int IcDialogAlert = 0x01080027;
        }

        public sealed partial class Id
        {
            public const int Content = 0x01020002;
            public const int Home = 0x0102002c;
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
        }

        public sealed partial class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }

        public sealed partial class String
        {
            public const int Cancel = 0x01040000;
            public const int No = 0x01040009;
            public const int Ok = 0x0104000a;
            public const int Yes = 0x01040013;
        }
    }
}
