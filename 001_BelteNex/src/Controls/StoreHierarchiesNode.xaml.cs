/*
 * Renders one node of a store hierarchy tree bound to a ShowStoreHierarchiesViewModel. On each
 * binding context change the node rebuilds its child container with one new node per Hierarchy
 * entry, so the subtree is built recursively. It then sets its indent from count, picks a
 * platform-specific pin icon from TypeIcon, and clears itemsPopulated.
 */
using Plugin.Multilingual;
using System;
using System.Resources;
using BelteNex.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreHierarchiesNode : ContentView 
    {
        /// <summary>
        /// i is 1 while idle and 0 while AutoExpand runs, so a binding change arriving
        /// mid-expansion on this same node skips expanding again.
        /// </summary>
        int i = 1;
        int count;



        string level;
        public string Level
        {
            // The getter appends a fixed suffix: a stored level of "2" reads back as "2, 1, 1, 1".
            get { return level + ", " + "1, 1, 1"; }
            set
            {
                level = value;
            }
        }

        public StoreHierarchiesNode()
        {
            InitializeComponent();
        }

        public ShowStoreHierarchiesViewModel Model
        {
            get { return this.BindingContext as ShowStoreHierarchiesViewModel; }
            set { this.BindingContext = value; }
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if(i == 1)
            {
                AutoExpand();
            }
            var storeHierarchyItem = (ShowStoreHierarchiesViewModel)this.BindingContext;
            // Indent is 6 units per count; after AutoExpand completes count is 0, giving margin 0,
            // and count then becomes 1.
            this.Margin = new Thickness(6 * count, 0, 0, 0);
            if (Device.RuntimePlatform == "iOS")
            {
                // iOS and Android differ only in the case of the file name prefix; other platforms
                // keep the current icon.
                LevelIcon.Source = ImageSource.FromFile("Pin_" + storeHierarchyItem.TypeIcon + "b.png");
            }
            if (Device.RuntimePlatform == "Android")
            {
                LevelIcon.Source = ImageSource.FromFile("pin_" + storeHierarchyItem.TypeIcon + "b.png");
            }
            storeHierarchyItem.itemsPopulated = false;


            count++;
        }

        void AutoExpand()
        {
            try
            {
                i--;


                var fullStore = this.BindingContext as ShowStoreHierarchiesViewModel;

                fullStore.ShowCollapse = false;
                // A new binding context replaces the child nodes instead of adding to them.
                ItemsContainer.Children.Clear();

                if (fullStore.Hierarchy != null && fullStore.Hierarchy.Count > 0)
                {
                    foreach (var value in fullStore.Hierarchy)
                    {
                        var childNode = new StoreHierarchiesNode();
                        // Assigning the context runs the child's own OnBindingContextChanged,
                        // which expands its subtree before the next sibling is added.
                        childNode.BindingContext = value;

                        ItemsContainer.Children.Add(childNode);
                    }

                    fullStore.itemsPopulated = true;

                    fullStore.Isvisible = true;
                }

                i++;

                count = 0;
            }
            catch (Exception x)
            {
                // Restores the guard so later binding changes still expand; count is not reset on
                // this path.
                i++;
                Console.WriteLine(x.Message);
            }
        }
    }
}
