/*
 * Supplies a default tab page footer: a render fragment with four DevExpress buttons, two of them
 * wired to callbacks built in the constructor. The back button closes the owning page through the
 * layout, and the add button's default handler completes without doing anything. The refresh
 * button has no click handler, and the delete button is disabled. Because the fragment reads the
 * public callback fields when it renders, a caller may replace them first.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components.Web;
using Client.Components;
using Client.Components.Interface;
using Client.Components.Models;
using Microsoft.AspNetCore.Components;

namespace Client.Components.General;

public class DefaultFooterButtons
{
    private readonly TabPageLayout _pageLayout;
    private readonly ITabLayoutPage _page;

    /// <summary>
    /// Public fields rather than properties; GetDefaultFooterButtons reads them when the fragment
    /// runs, so reassigning one before rendering changes what the button invokes.
    /// </summary>
    public EventCallback<MouseEventArgs> ClickBackButtonCallback;
    public EventCallback<MouseEventArgs> ClickAddButtonCallback;

    public DefaultFooterButtons(TabPageLayout pageLayout, ITabLayoutPage page)
    {
        _pageLayout = pageLayout;
        _page = page;

        ClickBackButtonCallback = EventCallback.Factory.Create<MouseEventArgs>(
            this,
            async (MouseEventArgs args) =>
            {
                await 
                    DefaultClickBackButtonCallback();
            });

        ClickAddButtonCallback = EventCallback.Factory.Create<MouseEventArgs>(
            this,
            async (MouseEventArgs args) =>
            {
	            await
		            DefaultClickAddButtonCallback();
            });
    }

    public Task<RenderFragment<TabPageLayoutFooterCreatingContext>> GetDefaultFooterButtons()
	{
		// Returned as an already completed task; the context argument is not used.
		return Task.FromResult<RenderFragment<TabPageLayoutFooterCreatingContext>>(context => builder =>
        {
			// Sequence numbers 0 to 20 must stay constant and ascending for Blazor's diffing, so
			// new attributes need numbers that keep that order.
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "d-flex align-items-center mt-2 py-2 mb-6");
			builder.OpenComponent<DxButton>(2);
            builder.AddAttribute(3, "Text", "Geri");
            builder.AddAttribute(4, "CssClass", "w-100px btn btn-light-primary hover-elevate-up form-control me-2 p-2");
            builder.AddAttribute(5, "IconCssClass", "fas fa-rotate-left");
            builder.AddAttribute(6, "Click", this.ClickBackButtonCallback);
            builder.CloseComponent();
			builder.OpenComponent<DxButton>(7);
            builder.AddAttribute(8, "Text", "Yenile");
            builder.AddAttribute(9, "CssClass", "w-100px btn btn-light-info hover-elevate-up form-control me-2 p-2");
            builder.AddAttribute(10, "IconCssClass", "fas fa-repeat");
            builder.CloseComponent();
			builder.OpenComponent<DxButton>(11);
            builder.AddAttribute(12, "Text", "Ekle");
            builder.AddAttribute(13, "CssClass", "w-100px btn btn-light-success hover-elevate-up form-control me-2 p-2");
            builder.AddAttribute(14, "IconCssClass", "fas fa-plus");
            builder.AddAttribute(15, "Click", this.ClickAddButtonCallback);
            builder.CloseComponent();
			builder.OpenComponent<DxButton>(16);
            builder.AddAttribute(17, "Text", "Sil");
            builder.AddAttribute(18, "CssClass", "w-100px btn btn-light-danger hover-elevate-up form-control me-2 p-2 disabled");
            builder.AddAttribute(19, "IconCssClass", "fas fa-trash-alt");
            // Disabled twice over: by the disabled CSS class and by Enabled set to false.
            builder.AddAttribute(20, "Enabled", false);
            builder.CloseComponent();
			builder.CloseElement();
        });
    }

    private async Task DefaultClickBackButtonCallback()
    {
        // With no layout the click does nothing.
        if (this._pageLayout != null) 
            await _pageLayout.ClosePage(this._page, true);
    }

    private async Task DefaultClickAddButtonCallback()
    {
        await Task.Delay(0);
    }

}
