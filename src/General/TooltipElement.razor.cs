/*
 * Wraps ChildContent in a div that carries tooltip settings as data-tip, data-side, data-delay and
 * data-theme attributes. The inline display: contents style means the wrapper creates no layout
 * box, so the child lays out as if it were not wrapped. The component only emits these attributes;
 * no code here shows a tooltip itself.
 */
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;

namespace Client.Components.General
{
    public class TooltipElement:ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public string CssClass { get; set; }

        [Parameter] public TooltipSides Side { get; set; }
        [Parameter] public int Delay { get; set; }
        [Parameter] public TooltipTheme Theme { get; set; }

        [Inject] IStringLocalizer<Resource> Localizer { get; set; } = default!;
        [Inject] PermissionManager permissionManager { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private ShortcutManager ShortcutManager { get; set; } = default!;
        [Inject] Client.Services.LoadingManager LoadingManager { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display: contents;");
            builder.AddAttribute(2, "data-tip", Text);
            // Side and Theme are written as their enum member names in lowercase.
            builder.AddAttribute(3, "data-side", Side.ToString().ToLower());
            // Delay is written as integer text, which is "0" when the parameter is not set.
            builder.AddAttribute(4, "data-delay", Delay);
            builder.AddAttribute(5, "data-theme", Theme.ToString().ToLower());
            builder.AddAttribute(6, "class", CssClass);
            // A bare attribute with no value; style selectors written against it match this
            // wrapper.
            builder.AddAttribute(7, "b-axaossb6d5");
            builder.AddContent(8, ChildContent);
            builder.CloseElement();
        }
    }
}
