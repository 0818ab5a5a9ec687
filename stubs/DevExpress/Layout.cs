// Stands in for DevExpress Blazor: button, tabs, drawer, layout breakpoint, loading panel and progress bar.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace DevExpress.Blazor
{
    /// <summary>Button showing IconCssClass and Text; ChildContent receives that default content and may wrap or replace it.</summary>
    public class DxButton : ComponentBase
    {
        [Parameter] public string Id { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> Click { get; set; }
        [Parameter] public ButtonRenderStyle RenderStyle { get; set; }
        [Parameter] public SizeMode? SizeMode { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string IconCssClass { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public RenderFragment<RenderFragment> ChildContent { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            RenderFragment content = c =>
            {
                if (!string.IsNullOrEmpty(IconCssClass))
                {
                    c.OpenElement(0, "span");
                    c.AddAttribute(1, "class", Ui.Css(IconCssClass, string.IsNullOrEmpty(Text) ? null : "me-1"));
                    c.CloseElement();
                }
                if (!string.IsNullOrEmpty(Text))
                {
                    c.OpenElement(2, "span");
                    c.AddContent(3, Text);
                    c.CloseElement();
                }
            };
            b.OpenElement(0, "button");
            b.AddMultipleAttributes(1, Attributes);
            b.AddAttribute(2, "id", Id);
            b.AddAttribute(3, "type", "button");
            b.AddAttribute(4, "class", Ui.Css("dxbl-btn btn", CssClass?.Contains("btn-") == true ? null : "btn-" + RenderStyle.ToString().ToLowerInvariant(),
                SizeMode == Blazor.SizeMode.Small ? "btn-sm" : SizeMode == Blazor.SizeMode.Large ? "btn-lg" : null, CssClass));
            b.AddAttribute(5, "disabled", !Enabled);
            b.AddAttribute(6, "onclick", Click);
            b.AddContent(7, ChildContent != null ? ChildContent(content) : content);
            b.CloseElement();
        }
    }

    /// <summary>Tab strip of DxTabPage children; clicking a tab raises ActiveTabIndexChanged with its index.</summary>
    public class DxTabs : ComponentBase
    {
        [Parameter] public string CssClass { get; set; }
        /// <summary>
        /// ScrollMode and RenderMode are ignored: the strip always scrolls horizontally, whereas
        /// DevExpress applies the chosen scroll and render modes.
        /// </summary>
        [Parameter] public TabsScrollMode ScrollMode { get; set; }
        [Parameter] public TabsRenderMode RenderMode { get; set; }
        [Parameter] public int ActiveTabIndex { get; set; }
        [Parameter] public EventCallback<int> ActiveTabIndexChanged { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        internal readonly List<DxTabPage> Pages = [];

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", Ui.Css("dxbl-tabs", CssClass));
            b.OpenElement(2, "ul");
            b.AddAttribute(3, "class", "nav nav-tabs flex-nowrap");
            b.AddAttribute(4, "style", "overflow-x:auto;overflow-y:hidden");
            b.OpenComponent<CascadingValue<DxTabs>>(5);
            b.AddComponentParameter(6, "Value", this);
            b.AddComponentParameter(7, "IsFixed", true);
            b.AddComponentParameter(8, "ChildContent", ChildContent);
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>
    /// Renders only the tab header from TabTemplate; DevExpress's tab page also takes Text and
    /// ChildContent and shows the active page's content, which this stub neither declares nor
    /// draws.
    /// </summary>
    public class DxTabPage : ComponentBase, IDisposable
    {
        [CascadingParameter] DxTabs Tabs { get; set; }
        [Parameter] public string Id { get; set; }
        [Parameter] public RenderFragment TabTemplate { get; set; }

        protected override void OnInitialized() => Tabs?.Pages.Add(this);

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            int index = Tabs?.Pages.IndexOf(this) ?? -1;
            b.OpenElement(0, "li");
            b.AddAttribute(1, "id", Id);
            b.AddAttribute(2, "class", "nav-item");
            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", Ui.Css("nav-link", index == Tabs?.ActiveTabIndex ? "active" : null));
            // The click only raises ActiveTabIndexChanged, so the highlighted tab changes only
            // when the parent passes the new ActiveTabIndex back, unlike DevExpress, where the
            // clicked tab becomes active by itself.
            b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Tabs?.ActiveTabIndexChanged.InvokeAsync(index) ?? Task.CompletedTask));
            b.AddContent(6, TabTemplate);
            b.CloseElement();
            b.CloseElement();
        }

        public void Dispose() => Tabs?.Pages.Remove(this);
    }

    /// <summary>TargetContent with a side panel (header, body, footer) shown while IsOpen.</summary>
    public class DxDrawer : ComponentBase
    {
        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
        /// <summary>
        /// Mode is ignored: the panel always sits beside TargetContent, while DevExpress lets
        /// DrawerMode choose between overlapping and shrinking the content.
        /// </summary>
        [Parameter] public DrawerMode Mode { get; set; }
        [Parameter] public DrawerPosition Position { get; set; }
        [Parameter] public bool ApplyBackgroundShading { get; set; }
        [Parameter] public string PanelWidth { get; set; }
        [Parameter] public RenderFragment HeaderTemplate { get; set; }
        [Parameter] public RenderFragment BodyTemplate { get; set; }
        [Parameter] public RenderFragment FooterTemplate { get; set; }
        [Parameter] public RenderFragment TargetContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", Ui.Css("dxbl-drawer d-flex position-relative w-100 h-100", Position == DrawerPosition.Right ? null : "flex-row-reverse"));
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "dxbl-drawer-content flex-grow-1");
            b.AddAttribute(4, "style", "min-width:0");
            b.AddContent(5, TargetContent);
            b.CloseElement();
            {
                // The closed panel stays rendered, hidden, so its content lives on (FilterComponent's filters register and keep their values).
                if (IsOpen && ApplyBackgroundShading)
                {
                    b.OpenElement(6, "div");
                    b.AddAttribute(7, "style", "position:absolute;inset:0;z-index:1;background:rgba(0,0,0,.3)");
                    b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsOpen = false; return IsOpenChanged.InvokeAsync(false); }));
                    b.CloseElement();
                }
                b.OpenElement(9, "div");
                b.AddAttribute(10, "class", Ui.Css("dxbl-drawer-panel flex-column bg-body border-start position-relative", IsOpen ? "d-flex" : "d-none"));
                b.AddAttribute(11, "style", Ui.Style("width", PanelWidth, "flex-shrink", "0", "z-index", "2"));
                b.OpenElement(12, "div");
                b.AddAttribute(13, "class", "dxbl-drawer-header d-flex justify-content-between align-items-center p-3");
                b.AddContent(14, HeaderTemplate);
                b.CloseElement();
                b.OpenElement(15, "div");
                b.AddAttribute(16, "class", "dxbl-drawer-body flex-grow-1 overflow-auto p-3");
                b.AddContent(17, BodyTemplate);
                b.CloseElement();
                b.OpenElement(18, "div");
                b.AddAttribute(19, "class", "dxbl-drawer-footer p-3");
                b.AddContent(20, FooterTemplate);
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
    }

    /// <summary>Renders nothing; raises IsActiveChanged when the viewport enters or leaves DeviceSize.</summary>
    public class DxLayoutBreakpoint : ComponentBase, IDisposable
    {
        [Inject] IJSRuntime DxJS { get; set; }
        [Parameter] public DeviceSize DeviceSize { get; set; }
        [Parameter] public bool IsActive { get; set; }
        [Parameter] public EventCallback<bool> IsActiveChanged { get; set; }

        DotNetObjectReference<DxLayoutBreakpoint> self;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender) return;
            self = DotNetObjectReference.Create(this);
            // DeviceSize is ignored: the media query is always the extra-small one, whereas
            // DevExpress watches the size the parameter names.
            await DxJS.InvokeVoidAsync("DxStandIn.breakpoint", self, "(max-width: 575.98px)"  /* XSmall */);
        }

        [JSInvokable]
        public Task SetActive(bool active)
        {
            if (active == IsActive) return Task.CompletedTask;
            IsActive = active;
            return IsActiveChanged.InvokeAsync(active);
        }

        public void Dispose() => self?.Dispose();
    }

    /// <summary>Shows ChildContent and, while Visible, an overlay with an indicator and Text over it (or over the PositionTarget element).</summary>
    public class DxLoadingPanel : ComponentBase
    {
        [Inject] IJSRuntime DxJS { get; set; }
        [Parameter] public bool Visible { get; set; }
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public bool IsContentBlocked { get; set; }
        [Parameter] public bool ApplyBackgroundShading { get; set; }
        [Parameter] public bool IndicatorAreaVisible { get; set; } = true;
        [Parameter] public bool IndicatorVisible { get; set; } = true;
        [Parameter] public string PositionTarget { get; set; }
        [Parameter] public int ZIndex { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        ElementReference overlay;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (Visible && ChildContent == null && !string.IsNullOrEmpty(PositionTarget))
                await DxJS.InvokeVoidAsync("DxStandIn.cover", overlay, PositionTarget);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            bool wrap = ChildContent != null, target = !wrap && !string.IsNullOrEmpty(PositionTarget);
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", Ui.Css("dxbl-loading-panel position-relative", CssClass));
            b.AddContent(2, ChildContent);
            if (Visible)
            {
                b.OpenElement(3, "div");
                b.AddAttribute(4, "class", "d-flex flex-column align-items-center justify-content-center");
                b.AddAttribute(5, "style", Ui.Style("position", wrap ? "absolute" : target ? "fixed" : null, "inset", wrap ? "0" : null, "z-index", ZIndex.ToString(),
                    "background", ApplyBackgroundShading ? "rgba(0,0,0,.25)" : null, "pointer-events", IsContentBlocked ? "auto" : "none"));
                b.OpenElement(6, "div");
                b.AddAttribute(7, "class", Ui.Css("d-flex align-items-center gap-2", IndicatorAreaVisible ? "bg-body shadow rounded p-3" : null));
                if (IndicatorVisible) b.AddMarkupContent(8, "<span class=\"spinner-border spinner-border-sm\" role=\"status\"></span>");
                b.AddContent(9, Text);
                b.CloseElement();
                b.AddElementReferenceCapture(10, r => overlay = r);
                b.CloseElement();
            }
            b.CloseElement();
        }
    }

    /// <summary>Horizontal bar filled to Value percent.</summary>
    public class DxProgressBar : ComponentBase
    {
        [Parameter] public double Value { get; set; }
        /// <summary>
        /// Type is ignored and the bar is always drawn horizontally; DevExpress also draws vertical
        /// and circular bars for other ProgressBarType values.
        /// </summary>
        [Parameter] public ProgressBarType Type { get; set; }
        [Parameter] public bool ShowIcon { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "dxbl-progress-bar d-flex align-items-center gap-2 w-100");
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "progress flex-grow-1");
            b.AddAttribute(4, "role", "progressbar");
            b.AddAttribute(5, "aria-valuenow", Value);
            b.OpenElement(6, "div");
            b.AddAttribute(7, "class", "progress-bar");
            // The width is Value clamped to a fixed 0 to 100 range; DevExpress maps Value against
            // its MinValue and MaxValue parameters, which this stub lacks.
            b.AddAttribute(8, "style", FormattableString.Invariant($"width:{Math.Clamp(Value, 0, 100)}%"));
            b.CloseElement();
            b.CloseElement();
            if (ShowIcon) b.AddMarkupContent(9, Value >= 100 ? "<span class=\"fas fa-check text-success\"></span>" : "<span class=\"spinner-border spinner-border-sm\"></span>");
            b.CloseElement();
        }
    }
}
