/*
 * An Editor that asks for a new layout measurement after every text change, so its size can track
 * its content.
 */
using Xamarin.Forms;

namespace BelteNex.Controls
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
            this.TextChanged += ExpandableEditor_TextChanged;
        }
        private void ExpandableEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }
    }
}
