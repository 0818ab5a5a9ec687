// Stands in for DevExpress Blazor: the popup window, the anchored drop-down and the context menu.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace DevExpress.Blazor
{
    /// <summary>Modal window shown while Visible or after ShowAsync; closed by CloseAsync, its close button, Escape or an outside click.</summary>
    public class DxPopup : ComponentBase, IPopupElementInfo, IDisposable
    {
        [Parameter] public string Id { get; set; }
        [Parameter] public string HeaderText { get; set; }
        [Parameter] public bool Visible { get; set; }
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
        [Parameter] public RenderFragment<IPopupElementInfo> BodyTemplate { get; set; }
        [Parameter] public RenderFragment<IPopupElementInfo> FooterContentTemplate { get; set; }
        [Parameter] public RenderFragment<IPopupElementInfo> HeaderContentTemplate { get; set; }
        [Parameter] public string BodyCssClass { get; set; }
        [Parameter] public string FooterCssClass { get; set; }
        [Parameter] public string HeaderCssClass { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public string Height { get; set; }
        [Parameter] public string MinWidth { get; set; }
        [Parameter] public string MinHeight { get; set; }
        [Parameter] public string MaxWidth { get; set; }
        [Parameter] public string MaxHeight { get; set; }
        /// <summary>
        /// DevExpress lets the user drag the window by its header when AllowDrag is set. This stub
        /// ignores AllowDrag and never raises DragStarted or DragCompleted.
        /// </summary>
        [Parameter] public bool AllowDrag { get; set; }
        /// <summary>
        /// DevExpress gives a resizable window its own resize handles and raises ResizeStarted and
        /// ResizeCompleted. This stub only sets the CSS resize property and never raises either
        /// event.
        /// </summary>
        [Parameter] public bool AllowResize { get; set; }
        /// <summary>
        /// DevExpress uses EnableAdaptivity to change the window's layout on small screens. This
        /// stub ignores it and uses the same layout at every size.
        /// </summary>
        [Parameter] public bool EnableAdaptivity { get; set; }
        [Parameter] public bool Scrollable { get; set; }
        [Parameter] public bool ApplyBackgroundShading { get; set; } = true;
        [Parameter] public bool ShowCloseButton { get; set; } = true;
        [Parameter] public bool CloseOnOutsideClick { get; set; } = true;
        [Parameter] public bool CloseOnEscape { get; set; } = true;
        [Parameter] public bool ShowFooter { get; set; }
        [Parameter] public bool ShowHeader { get; set; } = true;
        [Parameter] public int? ZIndex { get; set; }
        [Parameter] public int? PositionX { get; set; }
        [Parameter] public int? PositionY { get; set; }
        [Parameter] public HorizontalAlignment? HorizontalAlignment { get; set; }
        [Parameter] public VerticalAlignment? VerticalAlignment { get; set; }
        [Parameter] public SizeMode? SizeMode { get; set; }
        [Parameter] public EventCallback<PopupShowingEventArgs> Showing { get; set; }
        [Parameter] public EventCallback<PopupShownEventArgs> Shown { get; set; }
        [Parameter] public EventCallback<PopupClosingEventArgs> Closing { get; set; }
        [Parameter] public EventCallback<PopupClosedEventArgs> Closed { get; set; }
        [Parameter] public EventCallback<PopupCreatedEventArgs> Created { get; set; }
        [Parameter] public EventCallback<PopupDisposedEventArgs> Disposed { get; set; }
        [Parameter] public EventCallback<PopupResizeStartedEventArgs> ResizeStarted { get; set; }
        [Parameter] public EventCallback<PopupResizeCompletedEventArgs> ResizeCompleted { get; set; }
        [Parameter] public EventCallback<PopupDragStartedEventArgs> DragStarted { get; set; }
        [Parameter] public EventCallback<PopupDragCompletedEventArgs> DragCompleted { get; set; }

        bool shown, visibleParam;

        public Task ShowAsync() => InvokeAsync(() => Show(true));
        public Task CloseAsync() => InvokeAsync(() => Close(PopupCloseReason.Programmatically, true));

        protected override async Task OnParametersSetAsync()
        {
            // Only a change of the Visible parameter shows or hides; ShowAsync/CloseAsync keep working when the parent does not bind it.
            if (Visible == visibleParam) return;
            visibleParam = Visible;
            if (Visible) await Show(false);
            else await Close(PopupCloseReason.Programmatically, false);
        }

        protected override Task OnAfterRenderAsync(bool firstRender) => firstRender ? Created.InvokeAsync(new()) : Task.CompletedTask;

        async Task Show(bool notify)
        {
            if (shown) return;
            await Showing.InvokeAsync(new());
            shown = true;
            if (notify) await VisibleChanged.InvokeAsync(true);
            StateHasChanged();
            await Task.Yield(); // shown once drawn: its body's components exist when ShowAsync returns
            await Shown.InvokeAsync(new());
        }

        async Task Close(PopupCloseReason reason, bool notify)
        {
            if (!shown) return;
            var args = new PopupClosingEventArgs(reason);
            await Closing.InvokeAsync(args);
            if (args.Cancel) return;
            shown = false;
            if (notify) await VisibleChanged.InvokeAsync(false);
            StateHasChanged();
            await Closed.InvokeAsync(new());
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            if (!shown) return;
            int z = ZIndex ?? 1050;
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "dxbl-popup-backdrop");
            b.AddAttribute(2, "style", $"position:fixed;inset:0;z-index:{z};background:{(ApplyBackgroundShading ? "rgba(0,0,0,.4)" : "transparent")}");
            b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseOnOutsideClick ? Close(PopupCloseReason.OutsideClick, true) : Task.CompletedTask));
            b.CloseElement();

            string x = PositionX is int px ? px + "px" : null, y = PositionY is int py ? py + "px" : null;
            var h = HorizontalAlignment ?? Blazor.HorizontalAlignment.Center;
            var v = VerticalAlignment ?? Blazor.VerticalAlignment.Center;
            b.OpenElement(4, "div");
            b.AddAttribute(5, "id", Id);
            b.AddAttribute(6, "class", Ui.Css("dxbl-popup modal-content bg-body border rounded shadow", CssClass));
            b.AddAttribute(7, "role", "dialog");
            b.AddAttribute(8, "tabindex", "-1");
            b.AddAttribute(9, "style", Ui.Style("position", "fixed", "z-index", (z + 1).ToString(), "display", "flex", "flex-direction", "column",
                "left", x ?? (h == Blazor.HorizontalAlignment.Left ? "0" : h == Blazor.HorizontalAlignment.Center ? "50%" : null), "right", x == null && h == Blazor.HorizontalAlignment.Right ? "0" : null,
                "top", y ?? (v == Blazor.VerticalAlignment.Top ? "0" : v == Blazor.VerticalAlignment.Center ? "50%" : null), "bottom", y == null && v == Blazor.VerticalAlignment.Bottom ? "0" : null,
                "transform", $"translate({(x == null && h == Blazor.HorizontalAlignment.Center ? "-50%" : "0")},{(y == null && v == Blazor.VerticalAlignment.Center ? "-50%" : "0")})",
                "width", Width, "height", Height, "min-width", MinWidth, "min-height", MinHeight, "max-width", MaxWidth ?? "100vw", "max-height", MaxHeight ?? "100vh",
                "resize", AllowResize ? "both" : null, "overflow", AllowResize ? "auto" : null));
            b.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => e.Key == "Escape" && CloseOnEscape ? Close(PopupCloseReason.EscapePress, true) : Task.CompletedTask));
            if (ShowHeader)
            {
                b.OpenElement(11, "div");
                b.AddAttribute(12, "class", Ui.Css("modal-header", HeaderCssClass));
                b.OpenElement(13, "div");
                b.AddAttribute(14, "class", "flex-grow-1");
                if (HeaderContentTemplate != null) b.AddContent(15, HeaderContentTemplate(this));
                else b.AddContent(16, HeaderText);
                b.CloseElement();
                if (ShowCloseButton)
                {
                    b.OpenElement(17, "button");
                    b.AddAttribute(18, "type", "button");
                    b.AddAttribute(19, "class", "btn-close");
                    b.AddAttribute(20, "aria-label", "Close");
                    b.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(PopupCloseReason.CloseButtonClick, true)));
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.OpenElement(22, "div");
            b.AddAttribute(23, "class", Ui.Css("modal-body", BodyCssClass));
            b.AddAttribute(24, "style", "flex:1 1 auto;min-height:0;" + (Scrollable ? "overflow:auto" : ""));
            b.AddContent(25, BodyTemplate?.Invoke(this));
            b.CloseElement();
            if (ShowFooter && FooterContentTemplate != null)
            {
                b.OpenElement(26, "div");
                b.AddAttribute(27, "class", Ui.Css("modal-footer", FooterCssClass));
                b.AddContent(28, FooterContentTemplate(this));
                b.CloseElement();
            }
            b.CloseElement();
        }

        public void Dispose() { if (Disposed.HasDelegate) _ = Disposed.InvokeAsync(new()); }
    }

    /// <summary>Floating panel placed under the PositionTarget element, hidden until ShowAsync; an outside click or CloseAsync closes it.</summary>
    public class DxDropDown : ComponentBase, IPopupElementInfo, IDisposable
    {
        [Inject] IJSRuntime DxJS { get; set; }
        [Parameter] public string BodyCssClass { get; set; }
        [Parameter] public string FooterCssClass { get; set; }
        [Parameter] public bool FooterVisible { get; set; }
        [Parameter] public EventCallback<DropDownShownEventArgs> Shown { get; set; }
        [Parameter] public EventCallback<DropDownClosedEventArgs> Closed { get; set; }
        [Parameter] public bool PreventCloseOnPositionTargetClick { get; set; }
        [Parameter] public DropDownCloseMode CloseMode { get; set; }
        [Parameter] public PopupContentLoadMode ContentLoadMode { get; set; }
        /// <summary>
        /// DevExpress uses PositionMode to choose the side of PositionTarget where the drop-down
        /// appears. This stub never reads PositionMode; only PositionTarget is passed to the script
        /// call in OnAfterRenderAsync.
        /// </summary>
        [Parameter] public DropDownPositionMode PositionMode { get; set; }
        [Parameter] public string PositionTarget { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public string MaxWidth { get; set; }
        [Parameter] public string MinWidth { get; set; }
        [Parameter] public RenderFragment<IPopupElementInfo> HeaderTemplate { get; set; }
        [Parameter] public RenderFragment<IPopupElementInfo> BodyTemplate { get; set; }
        [Parameter] public RenderFragment<IPopupElementInfo> FooterTemplate { get; set; }

        bool shown, opening;
        ElementReference panel;
        DotNetObjectReference<DxDropDown> self;

        public Task ShowAsync() => InvokeAsync(() => { if (!shown) { shown = opening = true; StateHasChanged(); } });

        public Task CloseAsync() => InvokeAsync(async () =>
        {
            if (!shown) return;
            shown = false;
            StateHasChanged();
            await Closed.InvokeAsync(new());
        });

        [JSInvokable] public Task OutsideClick() => CloseAsync();

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!opening) return;
            opening = false;
            self ??= DotNetObjectReference.Create(this);
            await DxJS.InvokeVoidAsync("DxStandIn.dropDown", panel, PositionTarget, PreventCloseOnPositionTargetClick, self);
            await Shown.InvokeAsync(new());
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            if (!shown && ContentLoadMode != PopupContentLoadMode.Eager) return;
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "dxbl-dropdown dropdown-menu show p-0");
            b.AddAttribute(2, "style", Ui.Style("position", "fixed", "z-index", "1050", "display", shown ? "flex" : "none", "flex-direction", "column",
                "width", Width, "max-width", MaxWidth, "min-width", MinWidth));
            if (HeaderTemplate != null)
            {
                b.OpenElement(3, "div");
                b.AddAttribute(4, "class", "dxbl-dropdown-header p-2 border-bottom");
                b.AddContent(5, HeaderTemplate(this));
                b.CloseElement();
            }
            b.OpenElement(6, "div");
            b.AddAttribute(7, "class", Ui.Css("dxbl-dropdown-body flex-grow-1", BodyCssClass));
            b.AddContent(8, BodyTemplate?.Invoke(this));
            b.CloseElement();
            if (FooterVisible && FooterTemplate != null)
            {
                b.OpenElement(9, "div");
                b.AddAttribute(10, "class", Ui.Css("dxbl-dropdown-footer border-top", FooterCssClass));
                b.AddContent(11, FooterTemplate(this));
                b.CloseElement();
            }
            b.AddElementReferenceCapture(12, r => panel = r);
            b.CloseElement();
        }

        public void Dispose() => self?.Dispose();
    }

    /// <summary>Menu shown at the pointer by ShowAsync(mouse args), listing the DxContextMenuItem children of ChildContent and Items.</summary>
    public class DxContextMenu : ComponentBase
    {
        [Parameter] public RenderFragment Items { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public EventCallback<ContextMenuItemClickEventArgs> ItemClick { get; set; }
        [Parameter] public string PositionTarget { get; set; }
        [Parameter] public string CssClass { get; set; }

        bool shown;
        double x, y;

        public Task ShowAsync(MouseEventArgs e) => InvokeAsync(() => { x = e.ClientX; y = e.ClientY; shown = true; StateHasChanged(); });

        internal async Task OnItemClick(ContextMenuItemClickEventArgs args)
        {
            await ItemClick.InvokeAsync(args);
            shown = false;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            if (!shown) return;
            b.OpenElement(0, "div");
            b.AddAttribute(1, "style", "position:fixed;inset:0;z-index:1060");
            b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => shown = false));
            b.AddAttribute(3, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, () => shown = false));
            b.AddEventPreventDefaultAttribute(4, "oncontextmenu", true);
            b.CloseElement();
            b.OpenElement(5, "ul");
            b.AddAttribute(6, "class", Ui.Css("dxbl-context-menu dropdown-menu show", CssClass));
            b.AddAttribute(7, "style", FormattableString.Invariant($"position:fixed;left:{x}px;top:{y}px;z-index:1061"));
            b.OpenComponent<CascadingValue<DxContextMenu>>(8);
            b.AddComponentParameter(9, "Value", this);
            b.AddComponentParameter(10, "IsFixed", true);
            b.AddComponentParameter(11, "ChildContent", (RenderFragment)(c => { c.AddContent(12, ChildContent); c.AddContent(13, Items); }));
            b.CloseComponent();
            b.CloseElement();
        }
    }

    /// <summary>One context menu entry; an entry with Items or SubMenuTemplate opens a submenu instead of closing the menu.</summary>
    public class DxContextMenuItem : ComponentBase, IContextMenuItemInfo
    {
        [CascadingParameter] DxContextMenu Menu { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string IconCssClass { get; set; }
        [Parameter] public EventCallback<ContextMenuItemClickEventArgs> Click { get; set; }
        [Parameter] public bool BeginGroup { get; set; }
        [Parameter] public RenderFragment Items { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public RenderFragment<IContextMenuItemInfo> SubMenuTemplate { get; set; }

        bool subOpen;
        bool HasSubMenu => Items != null || SubMenuTemplate != null;

        async Task OnClick()
        {
            var args = new ContextMenuItemClickEventArgs(this);
            await Click.InvokeAsync(args);
            if (HasSubMenu) subOpen = !subOpen;
            else if (Menu != null) await Menu.OnItemClick(args);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            if (BeginGroup) b.AddMarkupContent(0, "<li><hr class=\"dropdown-divider\"></li>");
            b.OpenElement(1, "li");
            b.AddAttribute(2, "class", "position-relative");
            b.OpenElement(3, "button");
            b.AddAttribute(4, "type", "button");
            b.AddAttribute(5, "class", Ui.Css("dropdown-item d-flex align-items-center", CssClass));
            b.AddAttribute(6, "disabled", !Enabled);
            b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            if (!string.IsNullOrEmpty(IconCssClass))
            {
                b.OpenElement(8, "span");
                b.AddAttribute(9, "class", Ui.Css(IconCssClass, "me-2"));
                b.CloseElement();
            }
            b.AddContent(10, Text);
            if (HasSubMenu) b.AddMarkupContent(11, "<span class=\"ms-auto ps-3\">›</span>");
            b.CloseElement();
            if (HasSubMenu && subOpen)
            {
                b.OpenElement(12, "ul");
                b.AddAttribute(13, "class", "dropdown-menu show");
                b.AddAttribute(14, "style", "position:absolute;left:100%;top:0");
                b.AddContent(15, SubMenuTemplate != null ? SubMenuTemplate(this) : Items);
                b.CloseElement();
            }
            b.CloseElement();
        }
    }
}
