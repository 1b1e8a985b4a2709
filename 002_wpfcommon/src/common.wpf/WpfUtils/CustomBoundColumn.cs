/*
 * DataGrid column that shows each cell through a named DataTemplate looked up from the cell's
 * resources. The column's Binding path is bound directly to the row item, and the same template
 * element is used for both display and editing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace common.wpf.WpfUtils
{
    public class CustomBoundColumn : DataGridBoundColumn
    {
        public string TemplateName { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // The column's Binding must be a Binding; the cast throws for other BindingBase types.
            // Only its Path is copied, with the row item set as Source.
            var binding = new Binding(((Binding) Binding).Path.Path) {Source = dataItem};

            var presenter = new ContentControl
            {
                ContentTemplate = (DataTemplate) cell.FindResource(TemplateName)
            };

            presenter.SetBinding(ContentControl.ContentProperty, binding);

            return presenter;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }
}
