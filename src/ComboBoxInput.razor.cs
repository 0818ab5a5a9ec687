/*
 * Wraps the DevExpress combo box as a form input with an optional floating label, a "?" info
 * tooltip and keyboard shortcuts. OnInitialized adjusts CSS and turns off the dropdown button. The
 * render override wraps the combo in a div with the label and tooltip, while Build applies search
 * settings and a click-to-open handler before the base combo renders. After the first render,
 * JavaScript positions the tooltip and receives a .NET reference so it can call HandleKeyDown.
 * Tooltip visibility lives in showTooltip and tooltipTimer: hover shows it, and a click pins it
 * for four seconds or unpins it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Client.Components.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Client.Services;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace Client.Components
{
    public class ComboBoxInput<TData, TValue> : DxComboBox<TData, TValue>, IDisposable
    {
        #region Parameters

        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IStringLocalizer<Resources.Resource> Localizer { get; set; }
        [Inject] private PermissionManager permissionManager { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Parameter] public string DivCssClass { get; set; } = "align-items-center d-flex form-floating pb-2 w-100";
        [Inject] private ShortcutManager ShortcutManager { get; set; }
        [Parameter] public string LabelCssClass { get; set; } = "col-4 text-start quavinex-default-input-text me-3";
        [Parameter] public string Label { get; set; }
        [Parameter] public bool InGrid { get; set; }
        [Parameter] public bool AllowNull { get; set; } = true;
        [Parameter] public List<string> Shortcuts { get; set; } = new List<string>();
        [Inject] private LoadingManager LoadingManager { get; set; }
        [Parameter] public EventCallback<KeyboardEventArgs> ShortcutPressed { get; set; }
        [Parameter] public bool AllowSearch { get; set; } = true;
        [Parameter] public bool RequiredField { get; set; }
        [Parameter] public string InfoTooltip { get; set; }
        /// <summary>
        /// Drives the "show" class on the tooltip div; set by hover and click, cleared on mouse
        /// leave or when the click timer fires.
        /// </summary>
        private bool showTooltip = false;
        /// <summary>
        /// Non-null only while a click has pinned the tooltip; its presence both blocks hiding on
        /// mouse leave and makes the next click act as "hide".
        /// </summary>
        private System.Threading.Timer tooltipTimer;


        /// <summary>
        /// Each instance gets its own value, used in the label's for attribute, the tooltip element
        /// ids and the name of the per-instance JS function, so several combos on one page don't
        /// collide.
        /// </summary>
        private string id { get; set; } = GenerateGuid();

        #endregion Parameters

        #region Method

        /// <summary>
        /// Runs before the first render, so these parameter changes are in place when Build first
        /// hands off to the base combo.
        /// </summary>
        protected override void OnInitialized()
        {
            ShowDropDownButton = false;
            ShowValidationIcon = false;
            // A null CssClass would make Contains throw, so it becomes empty first.
            CssClass ??= "";
            // The check keeps the classes from being appended a second time when CssClass already
            // carries them.
            if (!CssClass.Contains("form-select"))
            {
                CssClass += " w-100 form-select d-flex align-items-center ";
            }
            // With no label there is nothing to float, so the wrapper drops form-floating and the
            // input gets padding instead.
            if (string.IsNullOrEmpty(Label))
            {
                CssClass += " p-1 ";
                DivCssClass = DivCssClass.Replace("form-floating", "");
            }
            base.OnInitialized();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // Inside a grid the bare combo is rendered with no wrapper, label or tooltip.
            if (InGrid)
            {
                Build(builder);
                return;
            }
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", DivCssClass);
            builder.AddContent(2, new RenderFragment(Build));
            if (!string.IsNullOrEmpty(Label))
            {
                builder.OpenElement(3, "label");
                builder.AddAttribute(4, "for", id);
                builder.AddAttribute(5, "class", "quavinex-floating-label");
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "label-text");
                builder.AddContent(8, Label);
                builder.CloseElement();
                // The icon is rendered only inside a label, but the tooltip div below appears
                // whenever InfoTooltip is set.
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    builder.OpenElement(9, "span");
                    builder.AddAttribute(10, "class", "tooltip-icon");
                    builder.AddAttribute(11, "id", "tooltip-icon-" + id);
                    builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleTooltipClick));
                    // Keeps a click on the icon from bubbling to the label and other ancestors, so
                    // it only toggles the tooltip.
                    builder.AddEventStopPropagationAttribute(13, "onclick", true);
                    builder.AddAttribute(14, "onmouseenter", EventCallback.Factory.Create(this, ShowTooltip));
                    builder.AddAttribute(15, "onmouseleave", EventCallback.Factory.Create(this, HideTooltip));
                    builder.AddMarkupContent(16, "?");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "id", "tooltip-" + id);
                // The tooltip stays in the markup all the time; only the "show" class changes, and
                // it is fixed-positioned so the JS can place it by viewport coordinates.
                builder.AddAttribute(19, "class", "global-tooltip " + (showTooltip ? "show" : ""));
                builder.AddAttribute(20, "style", "position: fixed; z-index: 999999;");
                builder.AddContent(21, InfoTooltip);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        protected void Build(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // BeginUpdate/EndUpdate batch the two search settings into one parameter update on the
            // DevExpress component.
            if (AllowSearch == true)
            {
                BeginUpdate();
                SearchMode = ListSearchMode.AutoSearch;
                SearchFilterCondition = ListSearchFilterCondition.Contains;
                EndUpdate();
            }
            // Works on a copy of Attributes; a caller-supplied onclick is kept, and only when none
            // exists is HandleFocus added so that clicking the field opens the list.
            var attributes = Attributes.ToDictionary(k => k.Key, v => v.Value);
            if (!attributes.ContainsKey("onclick"))
            {
                BeginUpdate();
                attributes.Add("onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleFocus));
                Attributes = attributes;
                EndUpdate();
            }

            base.BuildRenderTree(builder);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Tooltip için JavaScript kodu
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    // Defines a global function named with this instance's id that hooks
                    // mouseenter on the icon and places the tooltip 10px to its right, centred
                    // vertically: for an icon at top 100 with height 20 and a tooltip 40 high, top
                    // = 100 − 20 + 10 = 90px.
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
                // TryAdd leaves any existing quavinex-id alone; the StateHasChanged call
                // re-renders so the attribute reaches the element, and the same id is then handed
                // to the JS key handler.
                Attributes.TryAdd("quavinex-id", id);
                StateHasChanged();
                // The DotNetObjectReference is what lets the script call the JSInvokable
                // HandleKeyDown on this instance.
                await JS.InvokeAsync<object>("window.handleInputKeyPress", DotNetObjectReference.Create(this), id);
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        private void HandleFocus(MouseEventArgs e)
        {
            ShowDropDown();
        }

        private void HandleTooltipClick(MouseEventArgs e)
        {
            // Toggle: with no timer pending the click shows the tooltip; with one pending it hides
            // it.
            showTooltip = tooltipTimer == null;
            StateHasChanged();

            if (showTooltip)
            {
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    // Re-runs the per-instance JS setup so the icon's positioning handler is bound
                    // again before the tooltip shows.
                    JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
                }
                tooltipTimer?.Dispose();
                // The timer is created idle and started by Change as a one-shot after 4000 ms; its
                // callback returns to the renderer through InvokeAsync.
                tooltipTimer = new System.Threading.Timer(timer => InvokeAsync(() =>
                {
                    // Ignores a callback from a timer that has since been replaced or cleared, so
                    // an old timer cannot hide a newer pinned tooltip.
                    if (tooltipTimer != timer) return;
                    showTooltip = false;
                    tooltipTimer = null;
                    StateHasChanged();
                }));
                tooltipTimer.Change(4000, System.Threading.Timeout.Infinite);
            }
            else
            {
                tooltipTimer?.Dispose();
                tooltipTimer = null;
            }
        }

        private async void ShowTooltip()
        {
            if (!showTooltip)
            {
                showTooltip = true;
                StateHasChanged();
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    await JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
                }
            }
        }

        /// <summary>
        /// Mouse leave hides the tooltip only when no click has pinned it, so a pinned tooltip
        /// lasts the full four seconds.
        /// </summary>
        private void HideTooltip()
        {
            if (tooltipTimer == null)
            {
                showTooltip = false;
                StateHasChanged();
            }
        }

        [JSInvokable]
        public void HandleKeyDown(string Key)
        {
            // Only keys listed in Shortcuts react, matched exactly and case-sensitively; the args
            // carry nothing but Key.
            if (Shortcuts.Contains(Key))
            {
                KeyboardEventArgs args = new KeyboardEventArgs()
                {
                    Key = Key
                };
                FocusAsync();
                ShortcutPressed.InvokeAsync(args);
            }
        }

        public static object GetPropertyValue(object obj, string propertyName)
        {
            // Reads a public property by reflection and returns null when no such property exists;
            // obj itself must not be null, since GetType would throw.
            return obj.GetType().GetProperty(propertyName)?.GetValue(obj, null);
        }

        public void Dispose()
        {
            // Stops a pending timer so its callback doesn't run after the component is gone.
            tooltipTimer?.Dispose();
        }

        private static string GenerateGuid()
        {
            // Returns 12 random lowercase letters (26^12 possibilities), not a GUID; letters only
            // keep the value usable inside a JS function name and an element id.
            Random random = new Random();
            string chars = "abcdefghijklmnopqrstuvwxyz";
            return new string(Enumerable.Repeat(chars, 12)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }
        #endregion Method
    }
}
