/*
 * A map control that holds a list of shop pins and a set of callback slots for map, pin and
 * location events. The shown code only starts the pin list empty; every callback stays null until
 * something assigns it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

using BelteNex.Services.ModelClasses;

namespace BelteNex
{
    public class BelteNexMap : Map
    {
        public List<BelteNexMapPin> ShopPins { get; set; }
        public Action<object, EventArgs> OnLocationButtonClick { get; set; }
        public Action<double, double> OnMapLocationChange { get; set; }
        public Action<string> OnTDLinxClick { get; set; }
        public Action<ShopInfo> OnMarkerPinClick { get; set; }
        public Action ClearMarkerHighlight { get; set; }
        public Action ClearStoreDetailInfoPopup { get; set; }
        public Action<Position> CustomLocationLongPress { get; set; }
        public Action<bool> StorePinSelected { get; set; }

        public BelteNexMap()
        {
            ShopPins = new List<BelteNexMapPin>();
        }
    }
}
