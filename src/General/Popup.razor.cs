/*
 * Wraps a DevExpress popup as a dialog: each parameter is passed through to the DxPopup in the
 * markup, which also fills the popup field through its reference. Show and Close run on the
 * component's dispatcher through InvokeAsync. ShowWait shows the popup and then awaits the
 * inherited WaitAsync. Close calls the inherited EndWait once the popup has closed, which ties it
 * to a pending ShowWait.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;

namespace Client.Components.General;

public partial class Popup : DialogComponent {
    /// <summary>
    /// Each instance gets its own default id by formatting a new Guid after an "id" prefix, so two
    /// popups on a page do not share an element id unless the caller passes one.
    /// </summary>
    [Parameter] public string Id { get; set; } = $"id{Guid.NewGuid()}";
    [Parameter] public bool AllowDrag { get; set; } = true;
    [Parameter] public bool AllowResize { get; set; } = false;
    [Parameter] public string BodyCssClass { get; set; } = "";
    [Parameter] public RenderFragment<IPopupElementInfo> Body { get; set; }
    [Parameter] public EventCallback<PopupCreatedEventArgs> Created { get; set; }
    [Parameter] public EventCallback<PopupDisposedEventArgs> Disposed { get; set; }
    [Parameter] public bool EnableAdaptivity { get; set; } = true;
    [Parameter] public string Width { get; set; } = "";
    [Parameter] public string Height { get; set; } = "";
    [Parameter] public string MinWidth { get; set; } = "";
    [Parameter] public string MinHeight { get; set; } = "";
    [Parameter] public string MaxWidth { get; set; } = "";
    [Parameter] public string MaxHeight { get; set; } = "";
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public bool ApplyBackgroundShading { get; set; } = true;
    [Parameter] public bool ShowCloseButton { get; set; } = true;
    [Parameter] public bool CloseOnOutsideClick { get; set; } = true;
    [Parameter] public bool CloseOnEscape { get; set; } = true;
    [Parameter] public EventCallback<PopupShowingEventArgs> Showing { get; set; }
    [Parameter] public EventCallback<PopupShownEventArgs> Shown { get; set; }
    [Parameter] public new EventCallback<PopupClosingEventArgs> Closing { get; set; }
    [Parameter] public EventCallback<PopupClosedEventArgs> Closed { get; set; }
    [Parameter] public bool Scrollable { get; set; }
    [Parameter] public bool ShowFooter { get; set; } = true;
    [Parameter] public RenderFragment<IPopupElementInfo> FooterTemplate { get; set; }
    [Parameter] public string FooterCssClass { get; set; } = "";
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public int? ZIndex { get; set; }
    [Parameter] public bool ShowHeader { get; set; } = true;
    [Parameter] public RenderFragment<IPopupElementInfo> Header { get; set; }
    [Parameter] public string HeaderCssClass { get; set; } = "";
    [Parameter] public string HeaderText { get; set; } = "";
    [Parameter] public int? PositionX { get; set; }
    [Parameter] public int? PositionY { get; set; }
    [Parameter] public EventCallback<PopupResizeStartedEventArgs> ResizeStarted { get; set; }
    [Parameter] public EventCallback<PopupResizeCompletedEventArgs> ResizeCompleted { get; set; }
    [Parameter] public EventCallback<PopupDragStartedEventArgs> DragStarted { get; set; }
    [Parameter] public EventCallback<PopupDragCompletedEventArgs> DragCompleted { get; set; }
    [Parameter] public HorizontalAlignment? HorizontalAlignment { get; set; }
    [Parameter] public VerticalAlignment? VerticalAlignment { get; set; }
    DxPopup popup;

    /// <summary>
    /// Defaults to the medium size; a caller can pass null to let the popup choose its own size
    /// mode.
    /// </summary>
    [Parameter] public SizeMode? SizeMode { get; set; } = DevExpress.Blazor.SizeMode.Medium;

    /// <summary>
    /// Opens the popup and then awaits WaitAsync. The caller therefore does not resume at the end
    /// of showing, but at whatever point the base class's wait ends, such as the EndWait in Close.
    /// </summary>
    public async Task ShowWait() {
        await popup?.ShowAsync();
        await WaitAsync();
    }

    /// <summary>
    /// Opening is dispatched through InvokeAsync so that callers outside the renderer's context can
    /// use it.
    /// </summary>
    public async Task Show() {
        await InvokeAsync(async () => {
            await popup?.ShowAsync();
        });
    }

    public async Task Close() {
        await InvokeAsync(async () => {
            await popup?.CloseAsync();
        });
        // EndWait runs only after the close has been awaited, so a waiting caller resumes with the
        // popup already closed.
        EndWait();
    }
}
