/*
 * Carries one field's edit settings (search box, format, read-only flag and template) and hands
 * itself to the cascading EditableGridView on every render, drawing no markup itself; without a
 * grid nothing is registered.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Client.Components.General
{
    public class GridColumnEditCellEdit : ComponentBase
    {
        [Parameter]
        public string FieldName { get; set; }
        /// <summary>
        /// DefaultValue is only metadata; the initializer supplies true.
        /// </summary>
        [Parameter,DefaultValue(true)]
        public bool ShowSearchBox { get; set; } = true;
        [Parameter]
        public string Format { get; set; }
        [Parameter]
        public bool ReadOnly { get; set; } = false;
        [Parameter]
        public RenderFragment<object> ChildContent { get; set; }

        [CascadingParameter]
        public EditableGridView Grid { get; set; }


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            this.Grid?.AddEditCellEditTemplate(this);
            base.BuildRenderTree(builder);
        }
    }
}
