// Stands in for DevExpress Blazor: toasts (provider and notification service), file upload, and the service registration.
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace DevExpress.Blazor
{
    /// <summary>Sends each toast to the rendered DxToastProvider(s) whose Name equals ToastOptions.ProviderName.</summary>
    internal sealed class ToastNotificationService : IToastNotificationService
    {
        readonly List<DxToastProvider> providers = [];

        internal void Register(DxToastProvider p) { lock (providers) providers.Add(p); }
        internal void Unregister(DxToastProvider p) { lock (providers) providers.Remove(p); }
        DxToastProvider[] Providers { get { lock (providers) return [.. providers]; } }

        public void ShowToast(ToastOptions options) => ShowToast(options, null);
        public void ShowToast(ToastOptions options, RenderFragment content)
        {
            foreach (var p in Providers.Where(p => p.Name == options.ProviderName)) p.Add(options, content);
        }
        public void CloseToast(string id)
        {
            foreach (var p in Providers) p.Remove(id);
        }
    }

    /// <summary>Area where toasts sent through IToastNotificationService appear, newest last, at most MaxToastCount, hidden after their display time.</summary>
    public class DxToastProvider : ComponentBase, IDisposable
    {
        [Inject] IToastNotificationService DxToasts { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public int MaxToastCount { get; set; } = 5;
        [Parameter] public ToastAnimationType AnimationType { get; set; }
        [Parameter] public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Right;
        [Parameter] public VerticalEdge VerticalAlignment { get; set; }
        [Parameter] public TimeSpan DisplayTime { get; set; } = TimeSpan.FromSeconds(5);
        [Parameter] public string Width { get; set; }

        sealed record Toast(string Id, ToastOptions Options, RenderFragment Content) { public bool Frozen; }
        readonly List<Toast> toasts = [];

        protected override void OnInitialized() => (DxToasts as ToastNotificationService)?.Register(this);

        internal void Add(ToastOptions options, RenderFragment content)
        {
            var toast = new Toast(options.Id ?? Guid.NewGuid().ToString(), options, content);
            lock (toasts)
            {
                toasts.Add(toast);
                while (MaxToastCount > 0 && toasts.Count > MaxToastCount) toasts.RemoveAt(0);
            }
            _ = InvokeAsync(StateHasChanged);
            var time = options.DisplayTime ?? DisplayTime;
            if (time > TimeSpan.Zero) _ = Task.Delay(time).ContinueWith(_ => { if (!toast.Frozen) Remove(toast); });
        }

        internal void Remove(string id)
        {
            Toast toast;
            lock (toasts) toast = toasts.FirstOrDefault(t => t.Id == id);
            if (toast != null) Remove(toast);
        }

        void Remove(Toast toast)
        {
            lock (toasts) toasts.Remove(toast);
            _ = InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            Toast[] shown;
            lock (toasts) shown = [.. toasts];
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", Ui.Css("dxbl-toast-provider d-flex gap-2 p-2", VerticalAlignment == VerticalEdge.Bottom ? "flex-column-reverse" : "flex-column",
                HorizontalAlignment switch { HorizontalAlignment.Left => "align-items-start", HorizontalAlignment.Center => "align-items-center", _ => "align-items-end" }));
            foreach (var t in shown)
            {
                b.OpenElement(2, "div");
                b.SetKey(t);
                b.AddAttribute(3, "class", Ui.Css("toast show", "text-bg-" + t.Options.RenderStyle.ToString().ToLowerInvariant(), AnimationType == ToastAnimationType.Slide ? "dxbl-toast-slide" : null));
                b.AddAttribute(4, "data-bs-theme", t.Options.ThemeMode == ToastThemeMode.Dark ? "dark" : "light");
                b.AddAttribute(5, "role", "alert");
                b.AddAttribute(6, "style", Ui.Style("width", Width));
                b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { if (t.Options.FreezeOnClick) t.Frozen = true; }));
                b.OpenElement(8, "div");
                b.AddAttribute(9, "class", "d-flex align-items-start");
                b.OpenElement(10, "div");
                b.AddAttribute(11, "class", "toast-body flex-grow-1");
                b.AddContent(12, t.Content);
                b.CloseElement();
                if (t.Options.ShowCloseButton)
                {
                    b.OpenElement(13, "button");
                    b.AddAttribute(14, "type", "button");
                    b.AddAttribute(15, "class", "btn-close m-2");
                    b.AddAttribute(16, "aria-label", "Close");
                    b.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(t)));
                    b.CloseElement();
                }
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }

        public void Dispose() => (DxToasts as ToastNotificationService)?.Unregister(this);
    }

    /// <summary>File upload driven by an external select button and drop zone: each chosen file is posted as form field Name to UploadUrl.</summary>
    public class DxUpload : ComponentBase, IDisposable
    {
        [Inject] IJSRuntime DxJS { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public string UploadUrl { get; set; }
        [Parameter] public bool Visible { get; set; } = true;
        [Parameter] public string ExternalSelectButtonCssSelector { get; set; }
        [Parameter] public string ExternalDropZoneCssSelector { get; set; }
        [Parameter] public string ExternalDropZoneDragOverCssClass { get; set; }
        [Parameter] public bool AllowMultiFileUpload { get; set; }
        [Parameter] public List<string> AllowedFileExtensions { get; set; }
        [Parameter] public int MaxFileSize { get; set; }
        [Parameter] public EventCallback<FileUploadEventArgs> FileUploaded { get; set; }
        [Parameter] public EventCallback<IEnumerable<UploadFileInfo>> SelectedFilesChanged { get; set; }

        ElementReference input;
        DotNetObjectReference<DxUpload> self;
        List<UploadFileInfo> files = [];
        readonly HashSet<string> uploaded = [];

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender) return;
            self = DotNetObjectReference.Create(this);
            await DxJS.InvokeVoidAsync("DxStandIn.upload", self, input, new
            {
                url = UploadUrl, name = Name, button = ExternalSelectButtonCssSelector, zone = ExternalDropZoneCssSelector,
                over = ExternalDropZoneDragOverCssClass, multiple = AllowMultiFileUpload, accept = AllowedFileExtensions ?? [], max = MaxFileSize
            });
        }

        [JSInvokable]
        public Task Selected(List<UploadFileInfo> selected)
        {
            files = selected;
            uploaded.Clear();
            StateHasChanged();
            return SelectedFilesChanged.InvokeAsync(selected);
        }

        [JSInvokable]
        public Task Uploaded(string name)
        {
            uploaded.Add(name);
            StateHasChanged();
            return FileUploaded.InvokeAsync(new(files.FirstOrDefault(f => f.Name == name) ?? new() { Name = name }));
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "dxbl-upload");
            b.AddAttribute(2, "style", Visible ? null : "display:none");
            b.OpenElement(3, "input");
            b.AddAttribute(4, "type", "file");
            b.AddAttribute(5, "class", "d-none");
            b.AddAttribute(6, "multiple", AllowMultiFileUpload);
            b.AddAttribute(7, "accept", AllowedFileExtensions == null ? null : string.Join(",", AllowedFileExtensions));
            b.AddElementReferenceCapture(8, r => input = r);
            b.CloseElement();
            foreach (var f in files)
            {
                b.OpenElement(9, "div");
                b.AddAttribute(10, "class", "d-flex justify-content-between small py-1");
                b.OpenElement(11, "span");
                b.AddContent(12, f.Name);
                b.CloseElement();
                b.OpenElement(13, "span");
                // This stub marks each listed file with only a check mark or an ellipsis, whereas
                // DevExpress's DxUpload shows a progress bar and buttons for each file.
                b.AddContent(14, uploaded.Contains(f.Name) ? "✓" : "…");
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }

        public void Dispose() => self?.Dispose();
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// This stub registers only the toast service, and its AddDevExpressBlazor takes no options.
    /// DevExpress's method registers the library's services and accepts a delegate for global
    /// options.
    /// </summary>
    public static class DevExpressServiceCollectionExtensions
    {
        /// <summary>Registers the stand-in's services: IToastNotificationService (scoped).</summary>
        public static IServiceCollection AddDevExpressBlazor(this IServiceCollection services) =>
            services.AddScoped<IToastNotificationService, ToastNotificationService>();
    }
}
