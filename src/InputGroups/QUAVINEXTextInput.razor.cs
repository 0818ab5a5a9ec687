using DevExpress.Blazor;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Client.Services;
using Client.Components.Utilities;
using Client.Components.Resources;
using System.Collections.Generic;
using Client.Components.General;
using Client.Components.Models;

namespace Client.Components.InputGroups
{
    /// <summary>
    /// Labeled text box that reports subscribed keyboard shortcuts.
    /// </summary>
    public class QUAVINEXTextInput : DxTextBox
    {
        [Inject]
        private IStringLocalizer<Resource> Localizer { get; set; }
        [Inject]
        private PermissionManager permissionManager { get; set; }
        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private ShortcutManager ShortcutManager { get; set; }
        [Inject]
        private LoadingManager LoadingManager { get; set; }

        /// <summary>
        /// Optional CSS class for the outer container.
        /// </summary>
        [Parameter]
        public string DivCssClass { get; set; } = "col-3 align-items-center d-flex p-2";
        /// <summary>
        /// Optional CSS class for the label container.
        /// </summary>
        [Parameter]
        public string LabelCssClass { get; set; } = "col-4 text-start quavinex-default-input-text me-3";
        /// <summary>
        /// Text to display in the label and its tooltip.
        /// </summary>
        [Parameter]
        public string Label { get; set; } 
        /// <summary>
        /// Defines the shortcuts this component is subscribed to.
        /// Keys like "Enter", "Escape", etc.
        /// </summary>
        [Parameter]
        public List<string> Shortcuts {  get; set; } = new List<string>();
        /// <summary>
        /// Called when one of the shortcuts defined in the shortcut list is pressed.
        /// </summary>
        [Parameter]
        public EventCallback<KeyboardEventArgs> ShortcutPressed { get; set; }

        [Parameter]
        public int? MaxCharacter { get; set; }

        private bool validated { get; set; } = true;
        [Parameter]
        public bool ValidationStatus { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", DivCssClass);
            builder.OpenComponent<TooltipLabel>(2);
            builder.AddComponentParameter(3, "Label", Label);
            builder.AddComponentParameter(4, "LabelCssClass", LabelCssClass);
            builder.AddComponentParameter(5, "TooltipEnabled", true);
            builder.AddComponentParameter(6, "TooltipText", Label);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n    ");
            builder.AddContent(8, (RenderFragment)(a => Build(a)));
            builder.CloseElement();
        }

        protected void Build(RenderTreeBuilder builder)
        {
            // Sets default css class for the text box if no css is provided
            NullText = NullText ?? "";
            CssClass = CssClass ?? "quavinex-text-input w-100";
            var index = 0;
            builder.OpenElement(index++, "div");
            builder.AddAttribute(index++, "class", "w-100");
            builder.AddAttribute(index++, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            base.BuildRenderTree(builder);
            builder.CloseElement();

        }

        protected void setValidation(bool validationStatus)
        {
            if (validationStatus)
            {
                validated = true;
                CssClass += " is-valid";
            }
            else
            {
                validated = false;
                CssClass += " is-invalid";
            }
        }

        private void HandleKeyDown(KeyboardEventArgs e)
        {
            // Checks if the pressed key is one of the defined shortcuts
            if (Shortcuts.Contains(e.Key)) 
            {
                ShortcutPressed.InvokeAsync(e);
            }
        }
        /// <summary>
        /// Optional type of QUAVINEXInput to render.
        /// </summary>
        [Parameter]
        public InputGroupType type { get; set; } = InputGroupType.Custom;

    }
}
