/*
 * Tap event data carrying a hierarchy view model, the source node and a bubble-event flag.
 */
using Xamarin.Forms;
using BelteNex.ViewModels;

namespace BelteNex.ObteLix
{
    public class NodeEventArgs : TappedEventArgs
    {
        /// <summary>
        /// Passes null as the inherited tap parameter, so Parameter is always null.
        /// </summary>
        public NodeEventArgs() : base(null)
        {

        }
        public HierarchiesViewModel Model { get; set; }
        public bool IsBubbleEvent { get; set; } = false;
        public HierarchyNode Source { get; set; }
    }
}
