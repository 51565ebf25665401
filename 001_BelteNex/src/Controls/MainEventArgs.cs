using System;

namespace BelteNex.Controls
{
    public partial class BottomMenuBar
    {
        /// <summary>
        /// The args of BottomMenuBar's events; they carry nothing.
        /// </summary>
        public class MainEventArgs : EventArgs
        {
        }
    }
}
