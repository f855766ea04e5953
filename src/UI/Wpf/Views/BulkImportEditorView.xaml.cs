/*
 * A window whose OK handler sets DialogResult to true, which closes a window shown with
 * ShowDialog.
 */
using System.Windows;

namespace PriraTor.Connectors.MicroFocus.ContentManager.UI.Wpf.Views
{
    partial class BulkImportEditorView : Window
    {
        public BulkImportEditorView() => InitializeComponent();

        private void OnOk(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
