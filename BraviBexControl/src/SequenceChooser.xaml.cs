/*
 * Dialog that offers a list of sequence names in a combo box and reports the chosen one through
 * SelectedSequence. Ok sets DialogResult to true and Cancel sets it to false, and either one
 * closes the modal window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BraviBexControl
{
    /// <summary>
    /// Interaction logic for SequenceChooser.xaml
    /// </summary>
    public partial class SequenceChooser : Window
    {
        public  string SelectedSequence
        {
            // Returns null when nothing is selected, as with the parameterless constructor, which
            // supplies no items.
            get{ return (string)cmbSequences.SelectedItem;}
        }

        public SequenceChooser()
        {
            InitializeComponent();
        }


        public SequenceChooser(List<string> aSequence)
        {
            InitializeComponent();
            cmbSequences.ItemsSource = aSequence;
            cmbSequences.SelectedIndex = 0;
        }


        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;


        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
