/*
 * Shows themed toasts through IToastNotificationService, all sent to the provider named "Toasts".
 * Each public show method first reads the page theme through the JavaScript function
 * KTThemeMode.getMode. ShowError, ShowSuccess and ShowInfo go through ShowTimedToast, which
 * renders a title over a CSS bar and then animates that bar to empty over the toast's four-second
 * life. ShowExcelImportToast shows a persistent progress toast for an import request. When the
 * signed-in user's userid claim matches the request's UserID, it starts a background loop that
 * polls ComponentsHelper.ExcelImportStatus every five seconds. That loop updates the bar, then
 * swaps in a result toast at 100 percent or an error toast when the status is null.
 */
using Client.Components.Interface;
using Client.Components.Models;
using Client.Components.Utilities;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Collections.Concurrent;

namespace Client.Components.General
{
    public class ToastProvider : DxToastProvider
    {
        [Inject] private IToastNotificationService ToastService { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private ComponentsHelper ComponentsHelper { get; set; } = default!;
        [Inject] private ITabLayoutSessionManager sessionManager { get; set; } = default!;

        /// <summary>
        /// Holds the ids of import requests that passed the user check and got a poller;
        /// ShowExcelImportToast checks it at its end to decide whether to close the progress toast.
        /// </summary>
        public ConcurrentDictionary<Guid, string> ExcelToasts { get; set; } = new ConcurrentDictionary<Guid, string>();

        private void RenderToastProvider()
        {
            DxToastProvider dxToastProvider = new DxToastProvider();
            dxToastProvider.Name = "Toasts";
            dxToastProvider.MaxToastCount = 5;
            dxToastProvider.AnimationType = ToastAnimationType.Slide;
            dxToastProvider.HorizontalAlignment = global::DevExpress.Blazor.HorizontalAlignment.Right;
            dxToastProvider.VerticalAlignment = VerticalEdge.Top;
            dxToastProvider.DisplayTime = TimeSpan.FromSeconds(3.0);
            dxToastProvider.Width = "320px";
        }

        public void ShowToast(ToastOptions options)
        {
            ToastService.ShowToast(options);
        }

        private async Task<ToastThemeMode> GetThemeMode()
        {
            // Only the exact string "dark" picks the dark theme; any other value, including null,
            // gives Light.
            string mode = await JS.InvokeAsync<string>("KTThemeMode.getMode");
            return mode == "dark" ? ToastThemeMode.Dark : ToastThemeMode.Light;
        }

        private async Task ShowTimedToast(
    string title,
    ToastThemeMode mode,
    ToastRenderStyle renderStyle)
        {
            // The "N" format gives 32 hex digits with no hyphens, so each toast's bar has its own
            // element id and the script below targets only this one.
            string progressBarId = $"toast-progress-{Guid.NewGuid():N}";

            ToastService.ShowToast(
                new ToastOptions
                {
                    ProviderName = "Toasts",
                    ThemeMode = mode,
                    RenderStyle = renderStyle,
                    DisplayTime = TimeSpan.FromSeconds(4),
                    FreezeOnClick = true
                },
                builder =>
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "d-flex flex-column w-100");

                    builder.OpenElement(2, "h4");
                    builder.AddAttribute(3, "class", "mb-2");
                    // The title goes in as raw markup, so HTML in it such as <br /> renders
                    // instead of being escaped.
                    builder.AddMarkupContent(4, title);
                    builder.CloseElement();

                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "style",
                        "width:100%;height:4px;background-color:rgba(0,0,0,.08);border-radius:999px;overflow:hidden;");

                    // The bar starts at scaleX(1) anchored on the left, so shrinking it to
                    // scaleX(0) empties it from right to left.
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "id", progressBarId);
                    builder.AddAttribute(9, "style",
                        "width:100%;height:100%;background:linear-gradient(90deg,#6ea8fe,#0d6efd);border-radius:999px;transform-origin:left center;transform:scaleX(1);");
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            );

            // The pause gives the toast time to render; if the element is still missing, the
            // script returns without doing anything.
            await Task.Delay(120);

            // The 4s transition matches the 4-second DisplayTime, so the bar empties as the toast
            // expires. The 10 ms setTimeout lets the transition take effect before the transform
            // changes, so the bar animates instead of jumping.
            await JS.InvokeVoidAsync(
                "eval",
                $@"(function(){{const el=document.getElementById('{progressBarId}'); if(!el) return; el.style.transition='transform 4s linear'; setTimeout(function(){{ el.style.transform='scaleX(0)'; }}, 10);}})();"
            );
        }

        public async Task ShowError(string title)
        {
            var mode = await GetThemeMode();
            await ShowTimedToast(title, mode, ToastRenderStyle.Danger);
        }

        public async Task ShowSuccess(string title)
        {
            var mode = await GetThemeMode();
            await ShowTimedToast(title, mode, ToastRenderStyle.Success);
        }

        public async Task ShowInfo(string title)
        {
            var mode = await GetThemeMode();
            await ShowTimedToast(title, mode, ToastRenderStyle.Info);
        }

        public void Close(string id)
        {
            ToastService.CloseToast(id);
        }
        public async Task ShowExcelImportToast(Guid requestId)
        {
            var mode = await JS.InvokeAsync<string>("KTThemeMode.getMode");
            ToastThemeMode themeMode;
            if (mode == "dark")
                themeMode = ToastThemeMode.Dark;
            else
                themeMode = ToastThemeMode.Light;
            // The render fragment reads this value only when it renders, so the poller pushes
            // later values through progressBarRef.SetValue.
            double progressPercent = 0;
            ProgressBar progressBarRef = null;
            ToastService.ShowToast(
            new ToastOptions
            {
                ProviderName = "Toasts",
                ThemeMode = themeMode,
                RenderStyle = ToastRenderStyle.Primary,
                DisplayTime = TimeSpan.Zero,
                ShowCloseButton = false,
                Id = requestId.ToString()
            },
            builder =>
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "d-flex flex-start flex-column w-100");

                builder.OpenElement(2, "h4");
                builder.AddMarkupContent(3, "Excel'den veri çekiliyor...");
                builder.CloseElement();

                builder.OpenComponent<ProgressBar>(4);
                builder.AddAttribute(5, "Type", ProgressBarType.Horizontal);
                builder.AddAttribute(6, "Value", progressPercent);
                builder.AddAttribute(7, "ShowIcon", false);
                // progressBarRef stays null until the toast has rendered, which is why the poller
                // checks it before each update.
                builder.AddComponentReferenceCapture(8, comp => progressBarRef = (ProgressBar)comp);
                builder.CloseComponent();

                builder.CloseElement();
            }
        );
            StokExcelImportRequestAccessModel access;
            // Null when there is no token or no "userid" claim.
            var userid = sessionManager.Token?.Claims.FirstOrDefault(claim => claim.Type == "userid")?.Value;
            if (RequestAccessManager.StokExcelRequestAccesses.TryGetValue(requestId, out access))
            {
                // A poller starts only when an access entry exists and is non-null, and the claim
                // parses as an int equal to access.UserID. Otherwise the request never enters
                // ExcelToasts and the toast is closed at the end of this method.
                if (access != null && !string.IsNullOrEmpty(userid) && int.TryParse(userid, out var id))
                {
                    if (access.UserID == id)
                    {
                        ExcelToasts.TryAdd(requestId, requestId.ToString());

                        // This runs fire-and-forget, off the component's render context. The loop
                        // exits only when the status is null or the percent reaches 100.
                        _ = Task.Run(async () =>
                        {
                            while (true)
                            {
                                // The delay comes first, so the first status check happens five
                                // seconds after the toast appears.
                                await Task.Delay(5000);

                                // If the delegate is unassigned, ?. yields null, which the next
                                // branch treats as a failed import.
                                var status = ComponentsHelper.ExcelImportStatus?.Invoke(access.jobId);

                                if (status == null)
                                {
                                    ToastService.CloseToast(requestId.ToString());
                                    await ShowError("Excel aktarımı başarısız oldu");
                                    return true;
                                }

                                progressPercent = status.percent;

                                // This is an exact comparison, so a value such as 99.5 keeps the
                                // loop polling.
                                if (progressPercent == 100)
                                {
                                    ToastService.CloseToast(requestId.ToString());

                                    var results = status ?? new();
                                    // hasError picks both the Warning or Success style and which
                                    // completion message is shown.
                                    var hasError = results.errorLines.Any();

                                    var newoptions = new ToastOptions
                                    {
                                        ProviderName = "Toasts",
                                        ThemeMode = mode == "dark" ? ToastThemeMode.Dark : ToastThemeMode.Light,
                                        RenderStyle = hasError ? ToastRenderStyle.Warning : ToastRenderStyle.Success,
                                        DisplayTime = TimeSpan.Zero,
                                        Id = requestId.ToString()
                                    };

                                    void NewToastRenderFragment(RenderTreeBuilder builder)
                                    {
                                        builder.OpenElement(0, "div");
                                        builder.AddAttribute(1, "class", "d-flex flex-start flex-column w-100");

                                        builder.OpenElement(2, "h4");
                                        if (hasError)
                                            builder.AddMarkupContent(3, $"Excel aktarımı tamamlandı.<br />Hatalı aktarılan satırlar bulunmakta.");
                                        else
                                            builder.AddMarkupContent(3, $"Excel aktarımı tamamlandı.<br />Tüm satırlar sorunsuz şekilde aktarıldı.");
                                        builder.CloseElement();

                                        builder.OpenComponent<ExcelDetayButton>(4);
                                        builder.AddAttribute(5, "status", results);
                                        builder.AddAttribute(6, "toastId", requestId.ToString());
                                        builder.CloseComponent();

                                        builder.CloseElement();
                                    }

                                    // The result toast reuses the request id as its Id and a zero
                                    // DisplayTime, so it stays open until something closes it by
                                    // that id.
                                    ToastService.ShowToast(newoptions, NewToastRenderFragment);


                                    return true;
                                }

                                // Intermediate percentages go to the bar through InvokeAsync,
                                // which runs SetValue on the component's dispatcher instead of the
                                // background thread.
                                if (progressBarRef != null)
                                    await InvokeAsync(() => progressBarRef.SetValue(progressPercent));
                            }
                        });

                    }
                }
            }
            // This runs right after the poller is started, without waiting for it. It closes the
            // progress toast only for requests that got no poller. A repeated call for a tracked
            // request leaves its toast open.
            if (!ExcelToasts.ContainsKey(requestId))
                ToastService.CloseToast(requestId.ToString());
        }
    }
}
