/*
 * Tree view node whose header is a horizontal panel holding a check box and a text label, with an
 * optional Track kept in step with the check state. A click on the box pushes the new state down
 * through all descendants via SetGroupCheck. It then marks the immediate parent as checked only
 * when every child of that parent is checked. Children in Items are cast to this type, so the tree
 * must be built from these nodes alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BraviBexControl
{
    public class TreeViewItemWithCheckbox : TreeViewItem
    {
        private CheckBox check;
        private TextBlock textBlock;
        private StackPanel panel;
        private BraviBex.Model.Track containedTrack;
        private bool isMuted = false;

        /* Public and private methods and variables */

        public BraviBex.Model.Track ContainedTrack
        {
            get { return containedTrack; }
            set { containedTrack = value; }
        }
    
        public string HeaderText
        {
            get { return textBlock.Text; }
            set { textBlock.Text = value; }
        }

        public bool IsChecked
        {
            // Casts the nullable check state to bool, so the box needs a definite true or false
            // value.
            get { return (bool)check.IsChecked; }
            set
            {
                check.IsChecked = value;
                // The track is written only when its value differs, so assigning the same state
                // twice leaves the track untouched.
                if (containedTrack != null)
                {
                    if (containedTrack.Checked != value)
                    {
                        containedTrack.Checked = value;
                    }
                }
            }
        }

        public bool IsMuted
        {
            get { return isMuted; }
            set
            {
                isMuted = value;
                // Only turning muting on grays the label; setting it to false keeps the current
                // colour.
                if (isMuted)
                {
                    textBlock.Foreground = new SolidColorBrush(Colors.Gray);
                }
            }
        }

        public TreeViewItemWithCheckbox()
        {
            check = new CheckBox();
            textBlock = new TextBlock();
            panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            // add check box
            //
            check = new CheckBox();
            check.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            check.Click += new RoutedEventHandler(check_Click);
            check.Margin = new System.Windows.Thickness(0, 0, 2, 0);
            panel.Children.Add(check);

            // add header 
            //
            panel.Children.Add(textBlock);

            // assigned panel as a header
            this.Header = panel;
        }

        void check_Click(object sender, RoutedEventArgs e)
        {
            // Walks up from the clicked check box, through the header panel, to the node that owns
            // it.
            TreeViewItemWithCheckbox tViewItem = (TreeViewItemWithCheckbox)((StackPanel)((CheckBox)sender).Parent).Parent;
            if (tViewItem != null)
            {
                if (tViewItem.Items.Count > 0)
                {
                    SetGroupCheck(tViewItem, tViewItem.IsChecked);
                }
                else
                {
                    // The click has already toggled the box, so this assigns the same value again
                    // through the setter in order to copy it into the track.
                    tViewItem.IsChecked = this.IsChecked;
                }

                // Parent Checker..!!!!!
                if (tViewItem.Parent.GetType() == typeof(TreeViewItemWithCheckbox))
                {
                    // Only the direct parent is recomputed, because assigning IsChecked in code
                    // does not raise Click, so the change does not climb any higher.
                    TreeViewItemWithCheckbox tParrent = (TreeViewItemWithCheckbox)tViewItem.Parent;
                    bool allChildrenChecked = true;
                    foreach (TreeViewItemWithCheckbox tItem in tParrent.Items)
                    {
                        if (!tItem.IsChecked)
                        {
                            allChildrenChecked = false; break;
                        }
                    }
                    tParrent.IsChecked = allChildrenChecked;
                }
            }
        }

        private void SetGroupCheck(TreeViewItemWithCheckbox item, bool isChecked)
        {
            if (item.Items.Count > 0)
            {
                foreach (TreeViewItemWithCheckbox tItem in item.Items)
                {
                    SetGroupCheck(tItem, isChecked);
                    // The node's own state is set again after each child's subtree, so a node with
                    // children ends up with the same value as its leaves.
                    item.IsChecked = isChecked;
                }
            }
            else
                item.IsChecked = isChecked;
        }
    }
}
