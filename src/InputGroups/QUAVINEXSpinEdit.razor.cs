using DevExpress.Blazor;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Client.Components.General;
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;

namespace Client.Components.InputGroups;

public class QUAVINEXSpinEdit<TModel> : DxSpinEdit<TModel>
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
    [Parameter]
    public int? MaxCharacter { get; set; }
    /// <summary>
    /// Optional type of QUAVINEXInput to render.
    /// </summary>
    [Parameter]
    public InputGroupType type { get; set; } = InputGroupType.Custom;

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
        builder.AddMarkupContent(7, "\r\n\t");
        builder.AddContent(8, (RenderFragment)(a => Build(a)));
        builder.CloseElement();
    }

    protected void Build(RenderTreeBuilder builder)
    {
        // Sets default css class for the input if no css is provided
        CssClass = CssClass ?? "quavinex-text-input";

        base.BuildRenderTree(builder);
    }
}
