/*
 * Adds an AutoRecenter switch and a pin callback field to the map; with the switch on, the map
 * calls Extensions.Recenter whenever its property named IEnumerable changes.
 */
using System;
using Xamarin.Forms;
using System.Collections;
using Xamarin.Forms.GoogleMaps;
using System.Runtime.CompilerServices;

namespace TalveTia.Controls
{
    public class CustomMap : Map
    {
        public static readonly BindableProperty AutoRecenterProperty = BindableProperty.Create(nameof(AutoRecenter), typeof(bool), typeof(CustomMap), false, BindingMode.TwoWay);

        public bool AutoRecenter
        {
            get { return (bool)GetValue(AutoRecenterProperty); }
            set { SetValue(AutoRecenterProperty, value); }
        }

        public Action<Pin> InfoWindowClickedAction;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The name must match exactly; with AutoRecenter false, the default, no recentering
            // happens.
            if (AutoRecenter && propertyName == "IEnumerable")
                Extensions.Recenter(this, null);
        }
    }
}
