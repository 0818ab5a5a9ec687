/*
 * Extends the DevExpress button with permission-based hiding and a Bootstrap tooltip.
 * OnInitialized sets _allowRender once from PermissionManager, and ShouldRender returns it, so a
 * denied button renders nothing. After each render a background task edits CssClass, Id and
 * Attributes, re-renders and calls the SetTooltips script function. On first render it also
 * evaluates a script that clears tooltips when the button leaves the viewport; on later renders
 * the tooltip is rebuilt only when TooltipText differs from the last applied copy.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using DevExpress.Blazor;
using Client.Components.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Components.General;

public class QuavinexTooltipButton : DxButton
{
	[Inject]
	public IJSRuntime JS { get; set; }
	[Inject]
	public PermissionManager permissionManager { get; set; }
    [Parameter]
	[System.ComponentModel.DefaultValue("top")]
	public string TooltipPlacement { get; set; }
    [Parameter]
	public string TooltipText { get; set; }
    [Parameter]
    public string Permission { get; set; }

    private string _tooltipText { get; set; }
    /// <summary>
    /// A new identifier per instance, used as the element id so script can find this button.
    /// </summary>
    private Guid TooltipId { get; set; } = Guid.NewGuid();

    //izin varsa true ---->butonu gosteriyor
    //izin yoksa false---->butonu gostermiyor
    private bool _allowRender = true; 

    protected override void OnInitialized()
    {
        // Checked only here, so without a Permission the button always renders, and a later
        // Permission change does not alter visibility.
        if (!String.IsNullOrEmpty(Permission))
        {
            if (this.permissionManager.HasPermission(Permission))
            {
                _allowRender = true;
            }
            else
            {
                _allowRender = false;
            }
        }
        
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Calling ShouldRender here also suppresses the first render, which the framework would
        // otherwise perform regardless.
        if (this.ShouldRender() == true)
        {
            base.BuildRenderTree(__builder);
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Runs outside the render pass; every step that touches component state or JS goes back
        // through InvokeAsync.
        Task.Run(async () =>
        {
            await Task.Delay(1);
            if (firstRender)
            {
                this.CssClass += " pointer-events-all";
                this.Id = TooltipId.ToString();
                this.Attributes = new Dictionary<string, object>();
                ((Dictionary<string, object>)this.Attributes).Add("data-bs-toggle", "tooltip");
                ((Dictionary<string, object>)this.Attributes).Add("data-bs-placement", TooltipPlacement);
                ((Dictionary<string, object>)this.Attributes).Add("data-bs-title", TooltipText);
                // Stored before the re-render so the after-render pass it triggers finds equal
                // texts and does not rebuild the tooltip.
                _tooltipText = TooltipText;
                await InvokeAsync(this.StateHasChanged);

                try { await InvokeAsync(() => JS.InvokeVoidAsync("SetTooltips")); } catch { }
                
                await InvokeAsync(this.StateHasChanged);

                await Task.Delay(1);
            }
            else
            {
                // For example, a text change from A to B swaps the title attribute, re-renders,
                // disposes the old tooltip by id, then runs SetTooltips again.
                if (TooltipText != _tooltipText)
                {
                    try
                    {
	                    if (this.CssClass == null)
		                    this.CssClass = "";
	                    // The Contains check keeps the class from being appended more than once.
	                    if (!this.CssClass.Contains("pointer-events-all"))
		                    this.CssClass += " pointer-events-all";
                        if (this.Attributes == null)
		                    this.Attributes = new Dictionary<string, object>();

                        ((Dictionary<string, object>)this.Attributes).Remove("data-bs-title");
                        ((Dictionary<string, object>)this.Attributes).Add("data-bs-title", TooltipText);
                        _tooltipText = TooltipText;
                     
                        await InvokeAsync(this.StateHasChanged);

                        await Task.Delay(1);
                        await InvokeAsync(() => JS.InvokeVoidAsync("DisposeTooltip", this.TooltipId.ToString()));

                        await Task.Delay(1); 
                        await InvokeAsync(() => JS.InvokeVoidAsync("SetTooltips"));
                    }
                    catch { }
                }
            }

            try
            {
                if (firstRender)
                {
                    // Watches only this button's element; once it stops intersecting the viewport,
                    // every element with the tooltip class is removed.
                    string observer = @"let observer = new IntersectionObserver((entries, observer) => {
                    entries.forEach(entry => {
                        if (!entry.isIntersecting) {
                            $('.tooltip').remove()
                        }
                      });
                    }, {
                        root: null,
                        rootMargin: '0px',
                        threshold: 0
                    });
                    let element = document.getElementById('" + this.TooltipId.ToString() + @"')
                    observer.observe(element);
";

                    await InvokeAsync(() => JS.InvokeVoidAsync("eval", observer));
                }
            }
            catch {}
        });
    }

    protected override bool ShouldRender()
    {
        return this._allowRender;
    }
}
