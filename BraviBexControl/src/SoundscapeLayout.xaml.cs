/*
 * Lets the user choose how a project's parts are laid out and which parts to skip, working through
 * the project's ISoundscape interface. The constructor reads the muted and unassigned part counts
 * and the current Layouting value (0 for mixer routing, 1 for visible layout) to fill the labels,
 * enable the checkboxes and pick a radio button. The radio handlers then keep the checkboxes
 * consistent with the chosen layout. The OK handler writes the choices back to the project, with
 * one confirmation step.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Data;

using BraviBex.Model;
using MessageBox = System.Windows.MessageBox;
using BraviBex.Formats;

namespace BraviBexControl {
    /// <summary>
    /// Interaction logic for soundscapelayout.xaml
    /// </summary>
    public partial class SoundscapeLayout : Window {
        //Defines the (current) project to set up
        private Project _SSProject;
        public Project SSProject { get { return _SSProject; } set { _SSProject = value; } }

        public SoundscapeLayout(Project aProject) {
            InitializeComponent();

            this._SSProject = aProject;
            this.lblNrMutedParts.Content = ((ISoundscape)this._SSProject).NrMutedParts;
            this.lblNrUnassignedParts.Content = ((ISoundscape)this._SSProject).NrUnassignedParts;

            // Each ignore checkbox is enabled only when there is at least one part of that kind to
            // ignore.
            if (((ISoundscape)this._SSProject).NrMutedParts > 0)
            {
                this.chkIgnoreMuted.IsEnabled = true;
            }
            if (((ISoundscape)this._SSProject).NrUnassignedParts > 0)
            {
                this.chkUnassigned.IsEnabled = true;
            }
            //Define radiobutton selections
            if (((ISoundscape)this._SSProject).Layouting == 0) this.rdMixerRouting.IsChecked = true;
            else if (((ISoundscape)this._SSProject).Layouting == 1) this.rdVisibleLayout.IsChecked = true;
        }


        private void rdMixerRouting_Checked(object sender, RoutedEventArgs e) {
            if (this.rdMixerRouting.IsChecked == true)
            {
                // Under mixer routing the user cannot change the unassigned option; it is forced
                // on exactly when unassigned parts exist. For example, with 3 unassigned parts it
                // becomes checked, and with 0 it becomes unchecked.
                this.chkUnassigned.IsEnabled = false;

                if (((ISoundscape)this._SSProject).NrUnassignedParts > 0)
                {
                    this.chkUnassigned.IsChecked = true;
                }
                else
                {
                    this.chkUnassigned.IsChecked = false;
                }
                //Yes, always set IgnoreMutedParts if mixer routing is in place:
                this.chkIgnoreMuted.IsChecked = true;
            }
        }

        private void rdMixerRouting_Unchecked(object sender, RoutedEventArgs e) {

        }

        private void rdVisibleLayout_Checked(object sender, RoutedEventArgs e) {
            if (this.rdVisibleLayout.IsChecked == true)
            {
                // Switching to visible layout unlocks the unassigned option and clears it, so
                // unassigned parts are kept unless the user opts out again.
                if (!this.chkUnassigned.IsEnabled)
                {
                    this.chkUnassigned.IsEnabled = true;
                }
                this.chkUnassigned.IsChecked = false;
            }
        }

        private void rdVisibleLayout_Unchecked(object sender, RoutedEventArgs e) {

        }

        private void chkIgnoreMuted_Checked(object sender, RoutedEventArgs e) {

        }

        private void chkIgnoreMuted_Unchecked(object sender, RoutedEventArgs e) {

        }

        private void chkUnassigned_Checked(object sender, RoutedEventArgs e) {

        }

        private void chkUnassigned_Unchecked(object sender, RoutedEventArgs e) {

        }

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            // If neither radio button is checked, Layouting is left unchanged.
            if (this.rdMixerRouting.IsChecked == true)
            {
                ((ISoundscape)this._SSProject).Layouting = 0;
            }
            else if (this.rdVisibleLayout.IsChecked == true)
            {
                ((ISoundscape)this._SSProject).Layouting = 1;
            }
            if (this.chkIgnoreMuted.IsChecked == true)
            {
                ((ISoundscape)this._SSProject).IgnoreMutedParts = true;
            }
            else
            {
                ((ISoundscape)this._SSProject).IgnoreMutedParts = false;
            }
            if (this.chkUnassigned.IsChecked == true)
            {
                ((ISoundscape)this._SSProject).IgnoreUnassignedParts = true;
            }
            else
            {
                ((ISoundscape)this._SSProject).IgnoreUnassignedParts = false;
            }
            //some checks
            //Ignore Muted Parts is recommended to be true if Mixer Routing is used, in fact it is a contradiction
            MessageBoxResult result;
            // This check runs after the values are written. Answering No overrides the user's
            // choice and sets IgnoreMutedParts to true, while Yes keeps it false.
            if ((((ISoundscape)this._SSProject).IgnoreMutedParts == false) && (((ISoundscape)this._SSProject).Layouting == 0))
            {
                result = MessageBox.Show(Strings.SInfo1a, Strings.SWarning, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.No)
                {
                    ((ISoundscape)this._SSProject).IgnoreMutedParts = true;
                }
            }

            // Setting DialogResult closes a window shown with ShowDialog and returns true to its
            // caller.
            this.DialogResult = true;
        }
    }

    /// <summary>
    /// Converts a boolean to its invers
    /// </summary>
    public class BooleanConverter : IValueConverter {
        /// <summary>
        /// Returns the strings "true" or "false" with the same truth value as the input. The direct
        /// cast to bool throws on null or on a non-boolean value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            string ret = string.Empty;
            if ((bool)value == true)
            {
                ret = "true";
                return ret;
            }
            else
            {
                ret = "false";
                return ret;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The conversion works one way only, so two-way bindings cannot write back through it.
            throw new NotSupportedException();
        }
    }
}
