/*
 * Renders a page-select box from the three-parameter base class inside a positioned wrapper,
 * adding an optional floating label and, when InfoTooltip is set, a "?" icon with a tooltip. Build
 * adjusts CssClass and then lets the base class render the field. The tooltip is driven by
 * showTooltip and tooltipTimer. Hover opens it and mouseleave closes it, unless a click has pinned
 * it by starting a four-second timer; a second click or the timer's expiry closes it. A script
 * evaluated after the first render positions the fixed tooltip next to the icon.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Client.Components.General;
using Client.Components.InputGroups;
using Client.Components.Interface;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using QUAVINEXModels.Interfaces;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using DevExpress.Blazor;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Client.Components.InputGroups;

public class QUAVINEXModernPageSelectBoxInput_1<TModel, TDataModel, TPage> :ModernPageSelectBox_1<TModel, TDataModel,TPage>, IDisposable
    where TModel : class, IBYMApiModel, new()
    where TDataModel : class, IBYMApiModel, new()
    where TPage : ComponentBase, ITabLayoutPage
{
    /// <summary>
    /// Per-instance string of 12 random letters, used in the element ids and in the
    /// window.initTooltip_ name so several instances on one page do not collide.
    /// </summary>
    private string id { get; set; } = GenerateGuid();
    private bool showTooltip = false;
    private bool tooltipOpenedByClick = false;
    /// <summary>
    /// Set only while a click-pinned tooltip counts down to auto-hide; null means hover controls
    /// visibility.
    /// </summary>
    private System.Threading.Timer tooltipTimer;

    /// <summary>
    /// Order of output: wrapper div, inner select box, optional label with icon, then the tooltip
    /// element outside the label. The fixed sequence numbers keep the diff stable across the
    /// conditional branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", this.NewDivCssClass);
        __builder.AddAttribute(2, "style", "position: relative; width: 100%; margin-bottom:0.4rem; margin-top:0.4rem;");
        // Scoped-CSS attribute added to each element so the component's isolated styles apply.
        __builder.AddAttribute(3, "b-2rhxron6uq");

        // Базовое поле ввода выбора
        __builder.AddContent(4, (RenderFragment)((__builder2) =>
        {
            // Build normalises CssClass and renders the base select box here, ahead of the label.
            this.Build(__builder2);
        }
        ));
        // Если задана метка, добавляем label
        if (!string.IsNullOrEmpty(Label))
        {
            __builder.OpenElement(5, "label");
            __builder.AddAttribute(6, "for", this.id);
            __builder.AddAttribute(7, "class", "quavinex-floating-label");
            // Passing false leaves label clicks propagating; only the icon stops its click.
            __builder.AddEventStopPropagationAttribute(8, "onclick", false);
            __builder.AddAttribute(9, "b-2rhxron6uq");
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "label-text");
            __builder.AddAttribute(12, "b-2rhxron6uq");
            __builder.AddContent(13, Label);
            __builder.CloseElement();

            // Добавляем подсказку внутри label, если она есть
            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                // Static layer that precedes the icon inside the label.
                __builder.AddMarkupContent(14, "<div class=\"tooltip-white-layer\" b-2rhxron6uq></div>\r\n                ");
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "tooltip-background");
                __builder.AddAttribute(17, "b-2rhxron6uq");
                __builder.OpenElement(18, "span");
                __builder.AddAttribute(19, "class", "tooltip-icon");
                // The script in OnAfterRenderAsync finds the icon by this id.
                __builder.AddAttribute(20, "id", "tooltip-icon-" + this.id);
                __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleTooltipClick));
                // Stops the icon click from bubbling to the label and wrapper.
                __builder.AddEventStopPropagationAttribute(22, "onclick", true);
                // Hover can always show; mouseleave hides only when no click timer is running.
                __builder.AddAttribute(23, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, ShowTooltipHandler));
                __builder.AddAttribute(24, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, HideTooltipHandler));
                __builder.AddAttribute(25, "b-2rhxron6uq");
                __builder.AddMarkupContent(26, "\r\n                        ?\r\n                    ");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // Рендерим глобальный всплывающий элемент
        if (!string.IsNullOrEmpty(InfoTooltip))
        {
            // Rendered as a sibling of the label with fixed position and a very high z-index, so
            // parent containers do not clip it. The script supplies left and top.
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "id", "tooltip-" + id);
            // Visibility depends only on the "show" class, which follows showTooltip on each
            // render.
            __builder.AddAttribute(29, "class", "global-tooltip " + (showTooltip ? "show" : ""));
            __builder.AddAttribute(30, "style", "position: fixed; z-index: 999999;");
            __builder.AddAttribute(31, "b-2rhxron6uq");
            __builder.AddContent(32, InfoTooltip);
            __builder.CloseElement();
        }
        // Закрываем обёрточный div
        __builder.CloseElement();
    }

    [Parameter] public string? Label { get; set; }
    [Parameter] public string? DivCssClass { get; set; } = "align-items-center d-flex form-floating pb-2 w-100";
    /// <summary>
    /// Because this default is non-empty, OnParametersSet rebuilds the class only when the caller
    /// supplies null or an empty string.
    /// </summary>
    [Parameter] public string? NewDivCssClass { get; set; } = "align-items-center d-flex form-floating pb-2 w-100";
    [Parameter] public string? LabelCssClass { get; set; } = "col-4 text-start quavinex-default-input-text me-3";

    // Новый параметр для подсказки; если задан – будет отображаться иконка с всплывающей подсказкой
    [Parameter] public string? InfoTooltip { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IStringLocalizer<Client.Components.Resources.Resource> Localizer { get; set; } = default!;
    [Inject] PermissionManager permissionManager { get; set; } = default!;
    [Inject] NavigationManager Navigation { get; set; } = default!;
    [Inject] ShortcutManager ShortcutManager { get; set; } = default!;
    [Inject] LoadingManager LoadingManager { get; set; } = default!;

    protected override void OnInitialized()
    {
        // Works on a copy, so the caller's attribute dictionary is not modified. TryAdd keeps any
        // onkeydown the caller set and adds HandleKeyDown otherwise.
        var attrs = AdditionalAttributes != null
            ? new Dictionary<string, object>(AdditionalAttributes)
            : new Dictionary<string, object>();
        attrs.TryAdd("onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        AdditionalAttributes = attrs;
        base.OnInitialized();
    }

    protected override void OnParametersSet()
    {
        // Если NewDivCssClass не задан извне, формируем его автоматически на основе настроек Label
        if (string.IsNullOrEmpty(NewDivCssClass))
        {
            // Example: with Label "Code" the result is " form-floating align-items-center d-flex
            // pb-2 w-100 "; without a label, form-floating is omitted.
            NewDivCssClass = (string.IsNullOrEmpty(Label) ? "" : " form-floating ") + "align-items-center d-flex pb-2 w-100 ";
        }
        base.OnParametersSet();
    }

    /// <summary>
    /// Метод, настраивающий рендер внутреннего поля ввода.
    /// </summary>
    protected void Build(RenderTreeBuilder builder)
    {
        // Устанавливаем CSS-классы для inputGroup
        this.CssClass = this.CssClass ?? "quavinex-text-input";
        // Example: a null CssClass becomes "quavinex-text-input form-control d-flex". Contains
        // matches substrings, so "form-control-lg" already satisfies the first check. In-place
        // assignment keeps repeated renders from adding duplicates.
        if (!this.CssClass.Contains("form-control"))
        {
            this.CssClass += " form-control";
        }
        if (!this.CssClass.Contains("d-flex"))
        {
            this.CssClass += " d-flex";
        }
        // The base class draws the select box using the adjusted CssClass.
        base.BuildRenderTree(builder);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only on the first render, when the icon and tooltip are already in the DOM; without
        // InfoTooltip neither exists, so nothing runs.
        if (firstRender && !string.IsNullOrEmpty(InfoTooltip))
        {
            // Registers window.initTooltip_{id} and calls it. On mouseenter it sets left to the
            // icon's right edge plus 10px and centres the tooltip vertically on the icon. Example:
            // right 150, top 40, icon height 20 and tooltip height 30 give left 160px and top 40 -
            // 15 + 10 = 35px.
            await JS.InvokeVoidAsync("eval", $@"
                    window.initTooltip_{id} = function() {{
                        const tooltipIcon = document.getElementById('tooltip-icon-{id}');
                        const tooltip = document.getElementById('tooltip-{id}');

                        if (tooltipIcon && tooltip) {{
                            tooltipIcon.onmouseenter = function() {{
                                const rect = tooltipIcon.getBoundingClientRect();
                                tooltip.style.left = (rect.right + 10) + 'px';
                                tooltip.style.top = (rect.top - (tooltip.offsetHeight / 2) + (rect.height / 2)) + 'px';
                            }};
                        }}
                    }};
                    window.initTooltip_{id}();
                ");
        }
        await base.OnAfterRenderAsync(firstRender);
    }

    protected async Task HandleKeyDown(KeyboardEventArgs e)
    {
    }
    private void HandleTooltipClick(MouseEventArgs e)
    {
        // Toggle: a null timer opens and pins the tooltip; an existing timer means this click
        // closes it.
        showTooltip = tooltipTimer == null;
        StateHasChanged();

        if (showTooltip)
        {
            // Обновляем позиционирование при клике
            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                // Discarded task; the script re-attaches the positioning handler while the click
                // handler continues.
                _ = JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
            }

            // Автоматическое скрытие через 4 секунды
            tooltipTimer?.Dispose();
            // With the single-argument constructor, the Timer instance is its own state object.
            // The callback fires on a thread-pool thread, so InvokeAsync moves the state change
            // onto the component's dispatcher.
            tooltipTimer = new System.Threading.Timer(timer => InvokeAsync(() =>
            {
                // A timer that was disposed or replaced before firing leaves the state alone.
                if (tooltipTimer != timer) return;
                showTooltip = false;
                tooltipTimer = null;
                StateHasChanged();
            }));
            // One shot after 4000 ms; Timeout.Infinite means no period, and nothing fires until
            // this call.
            tooltipTimer.Change(4000, Timeout.Infinite);
        }
        else
        {
            // Removes the pin, so the next mouseleave can hide the tooltip again.
            tooltipTimer?.Dispose();
            tooltipTimer = null;
        }
    }
    /// <summary>
    /// Skips the work when the tooltip is already shown, such as after a click.
    /// </summary>
    private async void ShowTooltipHandler()
    {

        if (!showTooltip)
        {
            showTooltip = true;
            StateHasChanged();

            // Обновляем позиционирование при показе
            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                await JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
            }
        }
    }

    /// <summary>
    /// A click-pinned tooltip survives mouseleave; only an unpinned one is hidden here.
    /// </summary>
    private void HideTooltipHandler()
    {
        // Скрываем только если это не открыто по клику
        if (tooltipTimer == null)
        {
            showTooltip = false;
            StateHasChanged();
        }
    }
    /// <summary>
    /// Returns 12 characters, each chosen at random from the lowercase alphabet, which is valid in
    /// both HTML ids and JavaScript names.
    /// </summary>
    private static string GenerateGuid()
    {
        var random = new Random();
        return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz", 12)
            .Select(s => s[random.Next(s.Length)])
            .ToArray());
    }

    /// <summary>
    /// Disposes any pending auto-hide timer when the component is torn down.
    /// </summary>
    public void Dispose()
    {
        tooltipTimer?.Dispose();
    }
}
