/*
 * Renders one node of a tree bound to a HierarchiesViewModel and builds child HierarchyNode views
 * into ItemsContainer the first time the node is expanded, adding more as the model's Items
 * collection grows. Collapse, expand, select and download taps raise the matching event when this
 * node has a handler. Otherwise they pass to the HierarchyNode five Parent levels up, flagged as
 * bubbled so each ancestor forwards the same args. Only the node where a tap began changes its own
 * model state. A binding context change moves the CollectionChanged subscription to the new
 * model's Items.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;

using BelteNex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.ObteLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HierarchyNode : ContentView
    {
        /// <summary>
        /// Set only by the bool constructor; children created by this class pass true, so their
        /// platform checkbox is shown once they are bound.
        /// </summary>
        bool _checkBoxVisible = false;

        /// <summary>
        /// A tap stops at the first node, going upward, that has a handler for the matching event;
        /// nodes above that one never see it.
        /// </summary>
        public event EventHandler<NodeEventArgs> OnCollapse;
        public event EventHandler<NodeEventArgs> OnExpand;
        public event EventHandler<NodeEventArgs> OnDownload;
        public event EventHandler<NodeEventArgs> OnSelected;

        private string level;
        /// <summary>
        /// The getter appends a fixed suffix to the stored value, so setting "3" reads back as "3,
        /// 1, 1, 1".
        /// </summary>
        public string Level { get { return level + ", 1, 1, 1"; } set { level = value; } }

        /// <summary>
        /// Each Raise method sends this node as the event sender, not the element argument.
        /// </summary>
        public void RaiseCollapse(Element element, NodeEventArgs e)
        {
            OnCollapse?.Invoke(this, e);
        }

        public void RaiseExpand(Element element, NodeEventArgs e)
        {
            OnExpand?.Invoke(this, e);
        }

        public void RaiseDownload(Element element, NodeEventArgs e)
        {
            OnDownload?.Invoke(this, e);
        }

        public void RaiseSelected(Element element, NodeEventArgs e)
        {
            OnSelected?.Invoke(this, e);
        }

        public HierarchiesViewModel Model
        {
            get
            {
                // Returns null when the binding context is missing or of another type.
                return this.BindingContext as HierarchiesViewModel;
            }
            set
            {
                this.BindingContext = value;
            }
        }

        // The Items collection this node listens to; a new binding context drops it.
        System.Collections.ObjectModel.ObservableCollection<HierarchiesViewModel> subscribedItems;

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unsubscribing happens before the type check, so a null or foreign context leaves no
            // handler on the old collection.
            if (subscribedItems != null)
                subscribedItems.CollectionChanged -= ChildrenCollectionChanged;
            // A null or inherited context of another type is no node to show.
            var model = this.BindingContext as HierarchiesViewModel;
            if (model == null)
                return;

            this.Margin = new Thickness(5, 0, 0, 0);

            // NodeIcon is read as a file path on the device.
            LevelIcon.Source = ImageSource.FromFile(model.NodeIcon);

            // Clearing the flag makes the next expand rebuild the child views from the new model's
            // Items.
            model.itemsPopulated = false;

            // The reference is kept so the handler can be removed from this exact collection when
            // the context changes again.
            subscribedItems = model.Items;
            model.Items.CollectionChanged += ChildrenCollectionChanged;

            if (_checkBoxVisible)
            {
                // At most one checkbox shows, chosen by platform; on any other platform both stay
                // hidden.
                IosCheckBox.IsVisible = Device.RuntimePlatform == Device.iOS;
                AndroisCheckBox.IsVisible = Device.RuntimePlatform == Device.Android;
            }
        }

        public HierarchyNode()
        {
            InitializeComponent();
        }

        public HierarchyNode(bool checkBox)
        {
            _checkBoxVisible = checkBox;
            InitializeComponent();
        }

        void OnCollapseTap(object sender, EventArgs e)
        {
            // True only when an ancestor gets args that a descendant forwarded to it; a direct tap
            // passes plain EventArgs.
            var onBubbleEvent = e is NodeEventArgs && ((NodeEventArgs)e).IsBubbleEvent;

            if (OnCollapse != null)
            {
                var element = (Element)sender;
                // Bubbled args are passed on unchanged, so the subscriber sees the model of the
                // node that was tapped. New collapse args here get no Source, unlike the expand
                // and select paths.
                var args = (onBubbleEvent) ? e as NodeEventArgs : new NodeEventArgs() { Model = (HierarchiesViewModel)this.BindingContext };

                RaiseCollapse(element, args);
            }
            else
            {
                try
                {

                    // Walking five Parent levels relies on the XAML nesting between a child node
                    // and its parent's ItemsContainer. If the ancestor at that depth is not a
                    // HierarchyNode, the as cast yields null and the tap goes no further.
                    if (this.Parent?.Parent?.Parent?.Parent?.Parent != null)
                    {
                        var parentNode = this.Parent.Parent.Parent.Parent.Parent as HierarchyNode;

                        NodeEventArgs nodeEventArgs = null;

                        if (onBubbleEvent)
                            nodeEventArgs = e as NodeEventArgs;
                        else
                            nodeEventArgs = new NodeEventArgs()
                            {
                                Model = (HierarchiesViewModel)this.BindingContext,
                                IsBubbleEvent = true,
                                Source = this
                            };

                        // This node becomes the sender, and the parent repeats the same choice:
                        // raise its own event or climb again.
                        parentNode?.OnCollapseTap(this, nodeEventArgs);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            // Ancestors that get a bubbled tap skip this, so only the tapped node hides its
            // children and shows its expand control.
            if (!onBubbleEvent)
            {
                var node = this.BindingContext as HierarchiesViewModel;

                node.ShowExpand = true;
                node.Isvisible = false;
            }
        }

        async void OnExpandTap(object sender, EventArgs e)
        {
            // The loader is shown on every call, including bubbled calls at ancestors. StopLoader
            // is called from HandleInitialExpand or ChildrenCollectionChanged.
            await NavigationManager.Instance.ShowLoader();

            var onBubbleEvent = (e is NodeEventArgs && ((NodeEventArgs)e).IsBubbleEvent);

            if (OnExpand != null)
            {
                var element = (Element)sender;
                var args = (onBubbleEvent) ? e as NodeEventArgs : new NodeEventArgs() { Model = (HierarchiesViewModel)this.BindingContext, Source = this };

                RaiseExpand(element, args);
            }
            else
            {
                try
                {
                    if (this.Parent?.Parent?.Parent?.Parent?.Parent != null)
                    {
                        var parentNode = this.Parent.Parent.Parent.Parent.Parent as HierarchyNode;

                        NodeEventArgs nodeEventArgs = null;
                        if (onBubbleEvent)
                            nodeEventArgs = e as NodeEventArgs;
                        else
                            nodeEventArgs = new NodeEventArgs()
                            {
                                Model = (HierarchiesViewModel)this.BindingContext,
                                IsBubbleEvent = true,
                                Source = this
                            };

                        parentNode?.OnExpandTap(this, nodeEventArgs);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            // Building children is left to the tapped node. Ancestors only take part in raising or
            // forwarding the event.
            if (!onBubbleEvent)
                await HandleInitialExpand();
        }

        /// <summary>
        /// The first expand clears ItemsContainer and creates one child per item; for example, 3
        /// items give 3 children, with itemsPopulated and Isvisible both true. Later expands reuse
        /// those views and only set visibility from the child count.
        /// </summary>
        private async Task HandleInitialExpand()
        {
            try
            {
                HierarchiesViewModel model = this.BindingContext as HierarchiesViewModel;
                if (model is null)
                    return;

                model.ShowExpand = false;

                if (model.itemsPopulated)
                {
                    // A node whose Items were empty has no children, so it stays hidden on a
                    // repeat expand.
                    model.Isvisible = !(ItemsContainer.Children.Count == 0);
                    await NavigationManager.Instance.StopLoader();
                    return;
                }

                ItemsContainer.Children.Clear();

                if (model.Items != null && model.Items.Count > 0)
                {
                    foreach (var item in model.Items)
                    {
                        // Children built here pass true so they show a checkbox. Their
                        // BindingContext assignment triggers their own subscription to their
                        // item's Items.
                        var child = new HierarchyNode(true);
                        child.BindingContext = item;
                        ItemsContainer.Children.Add(child);
                    }

                    model.itemsPopulated = true;
                    model.Isvisible = true;

                    await NavigationManager.Instance.StopLoader();
                }

                // Marking an empty list as populated sends later expands through the quick
                // visibility branch above.
                if (model.Items.Count <= 0)
                    model.itemsPopulated = true;
            }
            catch (Exception ex)
            {
                await NavigationManager.Instance.StopLoader();
                Services.Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message,
                     Services.LogType.Error);
            }
        }

        async void OnSelectTap(object sender, EventArgs e)
        {
            if (OnSelected != null)
            {
                var element = (Element)sender;
                // Select follows the same raise-or-bubble pattern but changes no model state.
                var args = (e is NodeEventArgs && ((NodeEventArgs)e).IsBubbleEvent) ? e as NodeEventArgs : new NodeEventArgs() { Model = (HierarchiesViewModel)this.BindingContext, Source = this };

                RaiseSelected(element, args);
            }
            else
            {
                try
                {
                    if (this.Parent?.Parent?.Parent?.Parent?.Parent != null)
                    {
                        var parentNode = this.Parent.Parent.Parent.Parent.Parent as HierarchyNode;

                        NodeEventArgs nodeEventArgs = null;

                        if ((e is NodeEventArgs && ((NodeEventArgs)e).IsBubbleEvent))
                            nodeEventArgs = e as NodeEventArgs;
                        else
                            nodeEventArgs = new NodeEventArgs()
                            {
                                Model = (HierarchiesViewModel)this.BindingContext,
                                IsBubbleEvent = true,
                                Source = this
                            };

                        parentNode?.OnSelectTap(this, nodeEventArgs);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// The parameter is typed NodeEventArgs, so IsBubbleEvent is read with no type check. New
        /// args on the direct path carry only Model.
        /// </summary>
        async void OnDownloadTap(object sender, NodeEventArgs e)
        {
            if (OnDownload != null)
            {
                var element = (Element)sender;
                var args = (e.IsBubbleEvent) ? e : new NodeEventArgs() { Model = (HierarchiesViewModel)this.BindingContext };

                RaiseDownload(element, args);
            }
            else
            {
                try
                {
                    if (this.Parent?.Parent?.Parent?.Parent?.Parent != null)
                    {
                        var parentNode = this.Parent.Parent.Parent.Parent.Parent as HierarchyNode;

                        NodeEventArgs nodeEventArgs = null;

                        if (e.IsBubbleEvent)
                            nodeEventArgs = e;
                        else
                            nodeEventArgs = new NodeEventArgs()
                            {
                                Model = (HierarchiesViewModel)this.BindingContext,
                                IsBubbleEvent = true,
                                Source = this
                            };

                        // Forwarded the same way as the other taps, five Parent levels up.
                        parentNode?.OnDownloadTap(this, nodeEventArgs);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        async void ChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Only Add is handled; removals, replacements and resets leave the existing child
                // views in place.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var item in e.NewItems)
                    {
                        var child = new HierarchyNode(true);
                        child.BindingContext = item;
                        ItemsContainer.Children.Add(child);
                    }
                    // Adding items marks the node as populated and expanded, so a later expand
                    // does not rebuild the views that were added here.
                    this.Model.itemsPopulated = true;
                    this.Model.Isvisible = true;
                    this.Model.Childnode_expand = true;
                    // Stops the loader shown by an expand tap when the children arrive
                    // asynchronously after it.
                    await NavigationManager.Instance.StopLoader();
                }
            }
            catch (Exception ex)
            {
                await NavigationManager.Instance.StopLoader();
                Console.WriteLine(ex.Message);
            }
        }
    }
}
