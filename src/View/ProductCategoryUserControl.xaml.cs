using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using BelneLia.SLM.SLMCommute.ViewModel;
using System.Threading;
using System.Windows.Threading;

namespace BelneLia.SLM.SLMCommute.View
{
    /// <summary>
    /// This class is code behind of the TreeView UI control that provides
    /// display and confirmation of selected Machine, Feature, Bucket and Token information.
    /// </summary>
    public partial class ProductCategoryUserControl : UserControl
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ProductCategoryUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set the ContextMenu data context to the current datacontext of the control.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            (sender as ContextMenu).DataContext = this.DataContext;
        }

        /// <summary>
        /// Event handler called when a node within the treeview is expanded to set the mouse
        /// cursor to indicate status of building of the tree view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeNodeExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles up from nested items, so the expanded node comes from
            // OriginalSource and not from sender, which is the TreeView.
            TreeViewItem tvi = e.OriginalSource as TreeViewItem;
            if (tvi != null)
            {
                // Stays true when the node has no child collection or an empty one, so no wait
                // cursor is shown for a node with nothing to generate.
                bool containerNotGenerated = false;
                if (tvi.Header is BucketViewModel)
                {
                    containerNotGenerated = (tvi.Header as BucketViewModel).ProductCollection == null || (tvi.Header as BucketViewModel).ProductCollection.Count == 0;
                }
                else if (tvi.Header is ServerViewModel)
                {
                    containerNotGenerated = (tvi.Header as ServerViewModel).BucketCollection == null || (tvi.Header as ServerViewModel).BucketCollection.Count == 0;
                }
                // The wait cursor is set only while the child containers are still pending.
                if (tvi.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated && !containerNotGenerated)
                {
                    // This is declared before it is assigned so the lambda can refer to itself and
                    // unsubscribe once generation is done.
                    EventHandler itemsGenerated = null;
                    itemsGenerated = (s, args) =>
                    {
                        // StatusChanged also fires for in-progress states, so only the final
                        // ContainersGenerated state clears the cursor.
                        if (((System.Windows.Controls.ItemContainerGenerator)s).Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                        {
                            ((System.Windows.Controls.ItemContainerGenerator)s).StatusChanged -= itemsGenerated;
                            // Queuing at DataBind priority runs the cursor reset after binding
                            // work already waiting on the dispatcher.
                            tvi.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (ThreadStart)delegate { System.Windows.Input.Mouse.OverrideCursor = null; });
                        }
                    };
                    tvi.ItemContainerGenerator.StatusChanged += itemsGenerated;
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                }
            }
        }

        /// <summary>
        /// Remember the most recently selected TreeViewItem in the TreeView's Tag.
        /// </summary>
        private void tv_Selected(object sender, RoutedEventArgs e)
        {
            // Keyboard navigation reads the current item from here. Until the first selection it
            // is null, and Tab, Up and Down do nothing.
            tv.Tag = e.OriginalSource;
        }

        /// <summary>
        /// Handle the tree view key events - Tab, Down or Up.
        /// Relocate the selection to the next TreeViewItem within the TreeView when the events
        /// occur and set the corresponding tree node to the IsSelected state.
        /// </summary>
        private void tv_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Down || e.Key == Key.Up)
            {
                TreeViewItem item = tv.Tag as TreeViewItem;
                if (item != null)
                {
                    TreeViewItem nextItem = FindNextFocusableItem(item, true, e);
                    if (nextItem != null)
                    {
                        nextItem.IsSelected = true;
                    }
                }
                // This is marked handled even when no next item is found, so these keys never fall
                // through to the default TreeView or focus handling.
                e.Handled = true;
            }
        }

        /// <summary>
        /// When walkIntoSubtree is true, an expanded node yields its first child. The recursive
        /// calls pass false, so a node that was just left or climbed back to is not entered again.
        /// Example: from the last product of a bucket, the walk climbs to the bucket and returns
        /// the next enabled bucket. Returns null at the end of the tree.
        /// </summary>
        private TreeViewItem FindNextFocusableItem(TreeViewItem currentItem, bool walkIntoSubtree, KeyEventArgs e)
        {
            if (walkIntoSubtree && currentItem.IsExpanded)
            {
                // ContainerFromIndex gives null while child containers are not yet generated. In
                // that case the search continues with the siblings.
                TreeViewItem child = currentItem.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                if (child != null)
                {
                    if (child.IsEnabled)
                        return child;
                    else
                        return FindNextFocusableItem(child, false, e);
                }
            }

            // This is the parent TreeViewItem, or the TreeView for top-level items.
            ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(currentItem);
            if (parent != null)
            {
                int currentIndex = parent.ItemContainerGenerator.IndexFromContainer(currentItem);
                int count = parent.Items.Count;
                while (currentIndex < count)
                {
                    if ((e.Key == Key.Tab || e.Key == Key.Down) || (currentIndex == 0))
                        currentIndex = currentIndex + 1;
                    else if (e.Key == Key.Up)
                        currentIndex = currentIndex - 1;

                    // This is null past the last index or for containers not yet generated, and
                    // the loop moves on.
                    TreeViewItem currentChild = parent.ItemContainerGenerator.ContainerFromIndex(currentIndex) as TreeViewItem;
                    if (currentChild != null && currentChild.IsEnabled)
                        return currentChild;
                    // Up ends at the first sibling and goes on from the parent, as Down does past
                    // the last.
                    if (e.Key == Key.Up && currentIndex == 0)
                        break;
                }
                // Top-level items have the TreeView as parent. The cast fails there and the search
                // ends with null.
                TreeViewItem parentNode = parent as TreeViewItem;
                if (parentNode != null)
                    return FindNextFocusableItem(parentNode, false, e);
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// TextBox event handler to prevent keystrokes not allowed within the Tokens textbox.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int result;
            // Only input that parses as an integer, or a ".", gets through to the text box.
            if (!int.TryParse(e.Text, out result) && e.Text != ".")
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The PropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged on the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">property name</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region UI Event Handlers

        /// <summary>
        /// Button event handler to display help the user's clicking the Informaton button.
        /// </summary>
        private void Information_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("This allows you to adjust the number of tokens to commute based on the licenses chosen.", "SLM Commute", MessageBoxButton.OK);
        }

        /// <summary>
        /// TextBox event handler to update tokens when the user releases a key instead of clicking OK button.
        /// </summary>
        private void TextBox_KeyEnterUpdate(object sender, KeyEventArgs e)
        {
            try
            {
                LicenseTreeViewModel model = this.DataContext as LicenseTreeViewModel;
                // CanExecute is checked first, so a key release while the command is unavailable
                // does nothing.
                if (model != null && model.SelectLicenseCommand.CanExecute(null))
                    model.SelectLicenseCommand.Execute(null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// TextBox event handler to refresh the tokens binding target when the text changes.
        /// </summary>
        private void TextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }
        #endregion

    }
}
