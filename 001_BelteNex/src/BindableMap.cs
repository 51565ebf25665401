/*
 * Extends the Xamarin.Forms map with two bindable properties so bindings can drive it. Setting the
 * pin collection copies its pins into the map's Pins list and then replays later edits onto that
 * list. Setting the position recenters the map.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Xamarin.Forms.Maps;
using System.Collections.Specialized;

namespace BelteNex
{
    public class BindableMap : Xamarin.Forms.Maps.Map
    {
        /// <summary>
        /// Two-way bindable pin collection; each new value runs handlePropChanged, which resyncs
        /// the map's Pins with it.
        /// </summary>
        public static readonly BindableProperty MapPinsProperty =
           BindableProperty.Create("Pins", 
                                   typeof(ObservableCollection<Pin>), 
                                   typeof(BindableMap), 
                                   new ObservableCollection<Pin>(), 
                                   BindingMode.TwoWay,
                                   propertyChanged: handlePropChanged);

        /// <summary>
        /// Each new position moves the visible region to a span centred there with a 1000-metre
        /// radius; the default is latitude 0, longitude 0.
        /// </summary>
        public static readonly BindableProperty MapPositionProperty =
            BindableProperty.Create("MapPosition",
                                    typeof(Position),
                                    typeof(BindableMap),
                                    new Position(0, 0),
                                    BindingMode.TwoWay,
                                    propertyChanged: (b, o, n) => ((BindableMap)b).MoveToRegion(MapSpan.FromCenterAndRadius((Position)n, Distance.FromMeters(1000))));

        private static void handlePropChanged(BindableObject b, object oldValue, object newValue)
        {
            var bindable = (BindableMap)b;
            // Clearing first makes the map show exactly the new collection's pins rather than old
            // ones plus new.
            bindable.Pins.Clear();
            var newPins = (ObservableCollection<Pin>)newValue;
            foreach (var pin in newPins)
            {
                bindable.Pins.Add(pin);
            }
            
            // Later edits to the collection are queued onto the main thread, where Add, Remove and
            // Reset actions are mirrored into the map's Pins.
            newPins.CollectionChanged += (sender, e) => {
                Device.BeginInvokeOnMainThread(() => {
                    if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
                    {
                        foreach (object item in e.NewItems)
                        {
                            bindable.Pins.Add((Pin)item);
                        }
                        return;
                    }
                    else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
                    {
                        foreach (object item in e.OldItems)
                        {
                            bindable.Pins.Remove((Pin)item);
                        }
                    }
                    else if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        bindable.Pins.Clear();
                    }
                    return;
                });
            };
        }

        public IList<Pin> MapPins { get; set; }
        public List<BelteNexMapPin> CustomPins { get; set; }
        public Position MapPosition { get; set; }
    }
}
