/*
 * Registers itself as a field's display template with the cascading EditableGridView on every
 * render while drawing no markup; without a cascaded grid nothing is registered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Client.Components.General
{
    public class GridColumnEditCellDisplay : ComponentBase
    {
        [Parameter]
        public string FieldName { get; set; }
        [Parameter]
        public RenderFragment<object> ChildContent { get; set; }

        [CascadingParameter]
        public EditableGridView Grid { get; set; }


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            this.Grid?.AddEditCellDisplayTemplate(this);
            base.BuildRenderTree(builder);
        }
    }
}
