/*
 * Frames a data grid inside a filter component: applying filters reloads the grid and then calls
 * the parent's FilterApply callback, and the active filters can be read as a list or as one
 * concatenated string. The component redraws whenever GridViewTemplateStateService signals,
 * subscribing after the first render and unsubscribing in Dispose. The first render also runs
 * JavaScript on the settings button, and when no Filters fragment is given it applies filters at
 * once so the grid loads without the drawer. Removing a filter chip drops that filter and
 * re-applies.
 */
using QUAVINEXModels.Models.Api;
using DevExpress.Blazor;
using DevExpress.Data;
using ExcelDataReader;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Client.Utilities;
using System.Collections.Concurrent;
using Microsoft.Extensions.Primitives;
using System.Net.Http.Json;
using Newtonsoft.Json;
using System.Linq;
using Microsoft.Extensions.Localization;
using Client.Components.FilterComponent;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using Microsoft.JSInterop;

namespace Client.Components.General
{
    public partial class GridViewTemplate : ComponentBase, IDisposable
    {
        /// <summary>
        /// Set in Dispose so that signals arriving from the state service after teardown schedule
        /// no render on a disposed component.
        /// </summary>
        private bool _disposed;

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender && GridStateService != null)
            {
                GridStateService.Subscribe(RefreshUI);
            }
            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// The state service may call this from outside the renderer's context, so InvokeAsync
        /// marshals StateHasChanged onto it.
        /// </summary>
        private void RefreshUI()
        {
            if (_disposed) return;

            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            _disposed = true;

            if (GridStateService != null)
            {
                GridStateService.Unsubscribe(RefreshUI);
            }
        }
        public bool AllowRender { get; set; }
        [Parameter]
        public GridView grid { get; set; }
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        [Parameter]
        public RenderFragment GridHeader { get; set; }
        [Parameter]
        public RenderFragment GridBody { get; set; }
        [Parameter]
        public RenderFragment Filters { get; set; }
        [Parameter]
        public EventCallback FilterApply { get; set; }
        [Parameter]
        public string pageId { get; set; }
        [Parameter]
        public string gridId { get; set; }
        public bool DefaultFilter { get { return filterComponent?.DefaultFilter ?? false; } }
        [Parameter]
        public bool ShowFooterText { get; set; } = false;
        public FilterComponent.FilterComponent filterComponent { get; set; }
        private Dictionary<string, (object, object)> filterList = new Dictionary<string, (object, object)>();

        private List<object> filterColumnsList = new List<object>();

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender) {
                // Prefixing with the random ComponentId keeps element ids distinct when several
                // instances share a page.
                var buttonId = ComponentId + "-btn-grid-settings-open";

                try {
                    var script = $"var tooltip = new bootstrap.Tooltip(document.getElementById('{buttonId}'))";

                    JS.InvokeVoidAsync("eval", script);
                    // When the observed button leaves the viewport, every element with the tooltip
                    // class is removed from the document so a shown tooltip does not linger.
                    var script2 = $@"let observer = new IntersectionObserver((entries, observer) => {{
                    entries.forEach(entry => {{
                        if (!entry.isIntersecting) {{
                            $('.tooltip').remove()
                        }}
                      }});
                    }}, {{
                        root: null,
                        rootMargin: '0px',
                        threshold: 0
                    }});
                    let element = document.getElementById('{buttonId}')
                    observer.observe(element);
";
                    JS.InvokeVoidAsync("eval", script2);
                }
                catch (Exception ex) { 
                
                }
                try
                {
                    // When the button leaves the viewport, this looks for the centered column
                    // chooser dialog and, if present, clicks its header tool button.
                    var script = $@"let observer = new IntersectionObserver((entries, observer) => {{
                    entries.forEach(entry => {{
                        if (!entry.isIntersecting) {{
                            document.querySelector('dxbl-window-dialog.dxbl-grid-column-chooser-dialog.dxbl-popup-horizontalalignment-center.dxbl-popup-verticalalignment-center')?.querySelector('.dxbl-btn.dxbl-btn-text-secondary.dxbl-btn-tool.dxbl-window-header-button').click();
                        }}
                      }});
                    }}, {{
                        root: null,
                        rootMargin: '0px',
                        threshold: 0
                    }});
                    let element = document.getElementById('{ComponentId}-btn-grid-settings-open');
                    observer.observe(element);
";

                    JS?.InvokeVoidAsync("eval", script);
                }
                catch (Exception ex)
                {

                }
                // Without a Filters fragment, no drawer will ever raise OnFilterApply, so the grid
                // is loaded once here.
                if (Filters == null)
                {
                    OnFilterApply();
                }
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        [Inject]
        GridViewTemplateStateService GridStateService { get; set; }

        [Inject] IJSRuntime JS { get; set; }
        [Inject]
        private IStringLocalizer<Resource> Localizer { get; set; }
        [Inject] PermissionManager permissionManager { get; set; }
        [Inject] NavigationManager Navigation { get; set; }
        [Inject] ShortcutManager ShortcutManager { get; set; }

        [Inject]
        private LoadingManager LoadingManager { get; set; }

        /// <summary>
        /// Fixed per instance and used as the prefix of element ids in both the markup and the
        /// scripts.
        /// </summary>
        private string ComponentId { get; set; } = GenerateGuid();

        [Parameter]
        public string HeaderCssClas { get; set; } = "col-12 d-flex mb-2 bg-gray-300i bg-opacity-25 mt-4";
        [Parameter]
        public bool FullHeight { get; set; } = true;
        [Parameter]
        public string Height { get; set; } = "calc(100vh - 110px)";

        /// <summary>
        /// Picks each of 12 characters uniformly from the 26 lowercase letters, giving a value such
        /// as "qhzkapmdtrwe"; every call creates a new Random.
        /// </summary>
        private static string GenerateGuid()
        {
            var random = new Random();
            return new string(
                Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz", 12)
                    .Select(s => s[random.Next(s.Length)])
                    .ToArray()
            );
        }

        public List<Filtre> GetFilters(bool withDb = false)
        {
            return filterComponent.GetActiveFilters(withDb).Where(l => l.FilterActive).ToList();
        }

        /// <summary>
        /// BeginUpdate and EndUpdate batch the changes. The selection is cleared and listeners are
        /// told of the null before Reload, so no selection survives from the previous result set.
        /// </summary>
        public void OnFilterApply()
        {
            if (grid != null)
            {
                grid.BeginUpdate();
                grid.ClearSelection();
                grid.Reload();
                grid.EndUpdate();
            }
            if (FilterApply.HasDelegate) {
                FilterApply.InvokeAsync();
            }
        }

        /// <summary>
        /// Joins the string form of each active filter with no separator; when no filter is active
        /// the result is an empty string.
        /// </summary>
        public string GetFiltersSQL()
        {
            string searchQuery = "";

            filterComponent.GetActiveFilters(true).Where(l => l.FilterActive).ToList().ForEach(item => searchQuery += $"{item}");

            return searchQuery;
        }

        /// <summary>
        /// Lets outside code request a re-render; InvokeAsync makes the call valid from any thread.
        /// </summary>
        public void ChangedState()
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Called by a chip's remove button; re-applying makes the grid and chips reflect the
        /// removal at once.
        /// </summary>
        private void RemoveFilterAndRefresh(string filterName)
        {
            filterComponent?.RemoveFilter(filterName);
            OnFilterApply();
        }

        /// <summary>
        /// Called when a chip is clicked; it does nothing when the filter component is not yet
        /// bound.
        /// </summary>
        private async Task ClickedFilter(string filterName) {
            if (filterComponent != null) {
                await filterComponent.FocusFilter(filterName);
            }
        }
    }
}
