/*
 * Turns a resource key set in XAML into text for the current multilingual culture. The lookup goes
 * through one resource manager shared by all instances and built on first use. When no translation
 * is found, the key itself is returned.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Reflection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Multilingual;

namespace BelteNex.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// Built once on first use. It reads BelteNex.AppResources from this assembly.
        /// </summary>
        static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() =>
                                                        new ResourceManager(ResourceId,
                                                        typeof(TranslateExtension).GetTypeInfo().Assembly));
        /// <summary>
        /// Being const, it is fixed at compile time, so the lazy factory above can read it even
        /// though it is declared after the field.
        /// </summary>
        const string ResourceId = "BelteNex.AppResources";

        public string Text { get; set; }


        public object ProvideValue(IServiceProvider serviceProvider)
        {

            // A missing key gives an empty string, never null.
            if (Text == null)
                return "";
            // The culture is read from the plugin on each call, so a language change applies to
            // values provided afterwards.
            CultureInfo ci = CrossMultilingual.Current.CurrentCultureInfo;
            string translation = resmgr.Value.GetString(Text, ci);
            if (translation == null)
            {
                translation = Text; // returns the key when there is no translation
            }
            return translation;

        }
    }
}
