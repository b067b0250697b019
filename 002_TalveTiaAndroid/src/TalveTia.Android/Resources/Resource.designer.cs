#pragma warning disable 1591

namespace TalveTia.Droid {
    
    
    public partial class Resource {
        
        public partial class Id {
            
            // aapt resource value: 0x7f080000
            public const int addressLayout = 2131230720;
            
            // aapt resource value: 0x7f080001
            public const int subTextView = 2131230721;
            
            // aapt resource value: 0x7f080002
            public const int telephoneLayout = 2131230722;
            
            // aapt resource value: 0x7f080003
            public const int telephoneTextView = 2131230723;
            
            // aapt resource value: 0x7f080004
            public const int titoloTextView = 2131230724;
        }
        
        public partial class Layout {
            
            // aapt resource value: 0x7f0c0000
            public const int infowindow = 2131492864;
        }
        
        public partial class Styleable {
            
            static Styleable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Styleable() {
            }
        }
        
        public partial class Xml {
            
            // aapt resource value: 0x7f0b0000
            public const int xamarin_essentials_fileprovider_file_paths = 2131689472;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
