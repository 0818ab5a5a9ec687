/*
 * Hosts a tabbed page layout in which pages are Blazor components implementing ITabLayoutPage,
 * each identified by a GUID and rendered from a stored RenderFragment. Tab order lives in Pages
 * (index to GUID). Live instances reach PageContents only once the component reference is captured
 * after rendering. Popups follow the same pattern in their own dictionaries and stack on top of
 * the tabs. Opening, closing and reordering go through hooks on the pages, and RefreshPages
 * renumbers indexes to a 0..n-1 run. When SaveAndLoadPages is on, the tab set is written to a
 * per-user session store and rebuilt by reflection on the first render.
 */
using Client.Components.Interface;
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

namespace Client.Components.General
{
    public partial class TabPageLayout
    {
        /// <summary>
        /// Item of the list that the JavaScript drag-and-drop code sends to OnDragDroped: the tab
        /// index a page had before the drop and the index it should take.
        /// </summary>
        public class PageDragDroppedEventPageInfo
        {
            public int oldIndex { set; get; }
            public int newIndex { set; get; }
        }

        /// <summary>
        /// Tab order: key is the tab index and value is the page GUID. Keys can have gaps after a
        /// close or a drop until RefreshPages renumbers them.
        /// </summary>
        private Dictionary<int, Guid> Pages { get; set; } = new();
        /// <summary>
        /// Page instances by GUID, filled from the component reference capture. A tab can be in
        /// Pages and PageFragments before its instance appears here.
        /// </summary>
        private Dictionary<Guid, ITabLayoutPage> PageContents { get; set; } = new();
        /// <summary>
        /// Render fragments by GUID that create each tab's component; the layout markup renders
        /// these.
        /// </summary>
        private Dictionary<Guid, RenderFragment> PageFragments { get; set; } = new();
        /// <summary>
        /// Page types opened with SinglePage set, keyed by the instance GUID. OpenPage uses it to
        /// focus an existing tab instead of opening a second one.
        /// </summary>
        private Dictionary<Guid, Type> PageSingle { get; set; } = new();

        //Popup
        private Dictionary<int, Guid> PopupPages { get; set; } = new();
        /// <summary>
        /// Popup instances by GUID, registered from the popup fragment's reference capture.
        /// </summary>
        private Dictionary<Guid, ITabLayoutPage> PopupContents { get; set; } = new();
        /// <summary>
        /// Popup fragments by GUID; hasActivePopup looks only at this dictionary.
        /// </summary>
        private Dictionary<Guid, RenderFragment> PopupFragments { get; set; } = new();

        //Context menu
        private DxContextMenu ContextMenu { set; get; }
        /// <summary>
        /// Not used by the code in this file.
        /// </summary>
        private string ClickedItem { set; get; }
        /// <summary>
        /// Not used by the code in this file.
        /// </summary>
        private int RightClickedPage { set; get; }

        /// <summary>
        /// Component reference that shows the warning when the tab limit is reached. The
        /// null-conditional call means a missing reference just skips the warning.
        /// </summary>
        MessageBox MessageBox { set; get; }

        /// <summary>
        /// Key in Pages of the shown tab. GetCurrentPage resolves it, so it must be a key of Pages,
        /// not a position.
        /// </summary>
        private int SelectedIndex { get; set; }
        /// <summary>
        /// Key in PopupPages of the topmost popup. ClickClosePopup closes this entry.
        /// </summary>
        private int PopupIndex { get; set; }
        /// <summary>
        /// When false, the layout is never read from or written to the session store.
        /// SetSessionLayout and RefreshLayout both check it.
        /// </summary>
        [Parameter]
        public bool SaveAndLoadPages { get; set; } = true;

        public int PageCount { get => Pages.Count; }
        /// <summary>
        /// True while any popup fragment exists. While it is true, OpenPage turns every new page
        /// into a popup, even when popup was not requested.
        /// </summary>
        private bool hasActivePopup
        {
            get
            {
                if (PopupFragments.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }
        public async Task RefreshPages()
        {
            // The active page stays active; when it was closed, the tab now at its place (else the last) is.
            bool activeOpen = Pages.TryGetValue(SelectedIndex, out var activePage);
            // Renumbers only when keys have a gap. Example: keys {0,2,3} give max 3, so 3+1=4 > 3
            // and the pages are rekeyed 0,1,2 in the order Values yields them. Keys {0,1,2} give 3
            // > 3, which is false, so nothing changes.
            if (Pages.Count > 0)
                if (Pages.Keys.Max() + 1 > Pages.Keys.Count)
                {
                    // Snapshot the GUIDs before Clear so they survive the rebuild of the
                    // dictionary.
                    var tempPages = Pages.Values.ToArray();
                    Pages.Clear();
                    for (int i = 0; i < tempPages.Length; i++)
                    {
                        if (PageContents.TryGetValue(tempPages[i], out var item))
                            await item.OnRefreshPage(CreateRefreshEvent(tempPages[i], i));

                        Pages.Add(i, tempPages[i]);
                    }
                }

            // activeOpen was read before renumbering, so the active page is found again by GUID
            // under its new key. With no tabs left, Min(SelectedIndex, -1) and Max(0, …) give 0.
            SelectedIndex = activeOpen ? Pages.First(pair => pair.Value == activePage).Key : Math.Max(0, Math.Min(SelectedIndex, Pages.Count - 1));
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Popup version of RefreshPages: closes key gaps the same way but raises no refresh events
        /// and leaves PopupIndex unchanged. Callers must set PopupIndex themselves.
        /// </summary>
        public async Task RefreshPopups()
        {
            // Same gap test as RefreshPages, e.g. popup keys {0,2} give 3 > 2, so they become
            // {0,1}.
            if (PopupPages.Count > 0)
                if (PopupPages.Keys.Max() + 1 > PopupPages.Keys.Count)
                {
                    var tempPages = PopupPages.Values.ToArray();
                    PopupPages.Clear();
                    for (int i = 0; i < tempPages.Length; i++)
                    {
                        PopupPages.Add(i, tempPages[i]);
                    }
                }

            await InvokeAsync(StateHasChanged);
        }



        /// <summary>
        /// Called from JavaScript under the name "OnDragDropped". The reference passed to
        /// window.setDraggableTabs in OpenPage and SetLocalLayout is what makes it callable.
        /// </summary>
        [JSInvokable("OnDragDropped")]
        public async Task OnDragDroped(List<PageDragDroppedEventPageInfo> pageInfos)
        {
            // Works on a copy and reads the source GUIDs from the unchanged Pages. Example: a swap
            // {0→1, 1→0} sets new[1]=old[0] and new[0]=old[1] without the first write spoiling the
            // second read. Every oldIndex must be a key of Pages, or the indexer throws.
            Dictionary<int, Guid> newPages = new Dictionary<int, Guid>(Pages);

            foreach (PageDragDroppedEventPageInfo info in pageInfos)
            {
                newPages[info.newIndex] = this.Pages[info.oldIndex];
            }

            this.Pages = newPages;

            // Renumbers the keys, sends OnRefreshPage with the new indexes and keeps the active
            // tab selected by GUID.
            await RefreshPages();

            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Set on every render. RefreshLayout checks it so that layout changes made before the
        /// first render are not written to the session store.
        /// </summary>
        private bool rendered = false;
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            rendered = true;

            if (firstRender)
            {
                // Registers this instance with TabLayoutManager once the component has rendered
                // and its references exist.
                TabPageManager.SetTabLayout(this);

                // Restores the saved tabs only on the first render. GetSessionLayout returns ""
                // when decoding fails, which is not null. SetLocalLayout then swallows any error
                // from deserializing it.
                if (SaveAndLoadPages)
                {
                    string? layout = await GetSessionLayout();

                    if (layout != null)
                    {
                        await SetLocalLayout(layout);
                    }
                }

                // Renumbers keys and settles SelectedIndex after the restore, and also when
                // nothing was restored.
                await RefreshPages();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Matches only the exact runtime type, and looks only at tab instances already in
        /// PageContents. Popups and tabs whose reference is not yet captured are not counted.
        /// GetOpenPageInstance, by contrast, also matches derived types.
        /// </summary>
        public async Task<bool> IsOpen<TPage>() where TPage : ComponentBase, ITabLayoutPage
        {
            if (this.PageContents.Where(l => l.Value.GetType() == typeof(TPage)).Any())
                return true;

            return false;
        }

        public async Task ClosePage(string title)
        {
            await Task.Delay(0);
        }

        public async Task OpenPage(string title, RenderFragment page)
        {
            await Task.Delay(0);
        }

        /// <summary>
        /// The convenience overloads fill in defaults (no parent, popup false, an optional single
        /// parameter wrapped in an array or null) and all end in the overload that takes a parent,
        /// a popup flag and a parameter array.
        /// </summary>
        public async Task OpenPage<TPage>() where TPage : ComponentBase, ITabLayoutPage
        {
            await OpenPage<TPage>(default((string, object)?));
        }

        public async Task OpenPage<TPage>(ITabLayoutPage parent) where TPage : ComponentBase, ITabLayoutPage
        {
            await OpenPage<TPage>(parent, default((string, object)?));
        }

        public async Task OpenPage<TPage>(ITabLayoutPage parent, bool popup) where TPage : ComponentBase, ITabLayoutPage
        {
            await OpenPage<TPage>(parent, default, popup);
        }

        /// <summary>
        /// A given pair becomes a one-element array. A null pair sends null, which the main
        /// overload turns into an empty parameter dictionary.
        /// </summary>
        public async Task OpenPage<TPage>((string, object)? parameter) where TPage : ComponentBase, ITabLayoutPage
        {
            await OpenPage<TPage>(parameter is not null ? [(((string, object))parameter)] : null);
        }

        public async Task OpenPage<TPage>(ITabLayoutPage parent, (string, object)? parameter) where TPage : ComponentBase, ITabLayoutPage
        {
            await OpenPage<TPage>(parent, false, parameter is not null ? [(((string, object))parameter)] : null);
        }
        public async Task OpenPage<TPage>(ITabLayoutPage parent, (string, object)? parameter, bool popup) where TPage : ComponentBase, ITabLayoutPage
        {
            await OpenPage<TPage>(parent, popup, (parameter is not null ? [(((string, object))parameter)] : null));
        }


        public async Task OpenPage<TPage>(params (string ParameterName, object ParameterValue)[] parameters) where TPage : ComponentBase, ITabLayoutPage
        {
            await OpenPage<TPage>(null, false, parameters);
        }

        /// <summary>
        /// Each call takes exactly one route: focus an existing single-instance tab, refuse at 20
        /// tabs, add a popup, focus a tab with the same type and parameter hash, or create a new
        /// tab.
        /// </summary>
        public async Task OpenPage<TPage>(ITabLayoutPage? parent, bool popup = false, params (string ParameterName, object ParameterValue)[] parameters) where TPage : ComponentBase, ITabLayoutPage
        {
            // Builds the parameter dictionary handed to the page. Null gives an empty dictionary,
            // and a repeated ParameterName makes ToDictionary throw before anything opens.
            var pageParams = ((parameters is null ? new List<(string ParameterName, object ParameterValue)>() : parameters.ToList()) ?? new List<(string ParameterName, object ParameterValue)>()).ToDictionary(parameter => parameter.ParameterName, parameter => parameter.ParameterValue);

            // Looks for an open single-instance page of this type. Popup requests skip this check
            // and always open a new popup.
            var singlePage = PageSingle.Where(pair => pair.Value == typeof(TPage));

            if (singlePage.Count() > 0 && !popup)
            {
                var page = singlePage.First();
                // The GUID may no longer be in Pages. In that case the index is null and the code
                // goes on to open a new page.
                int? singlePageIndex = GetPageIndex(page.Key);

                if (singlePageIndex != null)
                {
                    SelectedIndex = (int)singlePageIndex;
                    // SelectedIndex is set either way, but the tab control is told and the page
                    // receives OnSinglePageAlreadyOpenOpened with the new parameters only when the
                    // tabs reference exists.
                    if (tabs != null)
                    {
                        await tabs.ActiveTabIndexChanged.InvokeAsync((int)singlePageIndex);
                        var existingComponentInstance = GetPage((int)singlePageIndex);
                        if (existingComponentInstance != null)
                        {
                            await existingComponentInstance?.OnSinglePageAlreadyOpenOpened(CreateCreatingEvent(existingComponentInstance.GUID, pageParams, parent));
                        }
                    }
                    return;
                }
            }

            // At most 20 tabs. Popups are not counted and are never refused here.
            if (Pages.Count >= 20 && popup == false)
            {
                MessageBox?.ShowWarning(Localizer["sekmesinirinaulasildienfazla20sekmeacilabilir"], "Uyarı");
                return;

            }

            // Once a popup is showing, any further page opens stacked as a popup over it.
            if (hasActivePopup || popup)
            {
                var popupGuid = Guid.NewGuid();

                // The wrapping div is part of the popup's markup only. Tab fragments render the
                // component directly.
                RenderFragment page = builder =>
                {
                    int i = 0;
                    builder.OpenElement(i++, "div");
                    builder.OpenComponent<TPage>(i++);
                    // Runs when the component instance is captured, which is the first moment its
                    // properties can be set. TryAdd keeps the first registration if the callback
                    // runs again.
                    builder.AddComponentReferenceCapture(i++, async (pageRef) =>
                    {
                        ITabLayoutPage page = (ITabLayoutPage)pageRef;
                        page.GUID = popupGuid;
                        page.PageParameters = pageParams;
                        page.Parent = parent;
                        page.FromPopup = true;

                        PopupContents.TryAdd(popupGuid, page);
                        await page.OnCreatingPage(CreateCreatingEvent(popupGuid, pageParams, parent));
                    });
                    builder.CloseComponent();
                    builder.CloseElement();
                };

                // The new popup takes key max+1, or 0 when there are none. Example: keys {0,1}
                // give 2, so it sits above the existing ones.
                int popupPagesMax = 0;
                if (PopupPages.Count > 0)
                {
                    popupPagesMax = PopupPages.Keys.Max() + 1;
                }

                PopupPages.Add(popupPagesMax, popupGuid);
                PopupFragments.Add(popupGuid, page);

                // The new popup becomes the topmost one that ClickClosePopup will close.
                PopupIndex = PopupPages.Keys.Max();
                await InvokeAsync(StateHasChanged);
                return;
            }

            

            
            // Tabs of the same type count as duplicates when the hash of their JSON-serialized
            // parameters matches, e.g. two opens with identical parameters focus the first tab.
            var pageParamsHash = SHA256Hasher.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(pageParams));

            // The match is made against each page's own PageParametersHash value.
            if (this.PageContents.Any(l => (l.Value.GetType() == typeof(TPage) && l.Value.PageParametersHash == pageParamsHash)))
            {
                var existingPage = this.PageContents.FirstOrDefault(l => (l.Value.GetType() == typeof(TPage) && l.Value.PageParametersHash == pageParamsHash));

                int? singlePageIndex = GetPageIndex(existingPage.Key);
                // Falls back to tab 0 when the matching instance is not in Pages.
                SelectedIndex = singlePageIndex ?? 0;
                if (tabs != null)
                {
                    await tabs.ActiveTabIndexChanged.InvokeAsync(singlePageIndex ?? 0);
                    if (existingPage.Value != null)
                    {
                        await existingPage.Value?.OnSinglePageAlreadyOpenOpened(CreateCreatingEvent(existingPage.Key, pageParams, parent));
                    }
                }

                return;
            }



            // The loading indicator stays up until the new page's OnCreatingPage finishes inside
            // the reference capture below.
            await LoadingManager.Show();
            var pageGuid = Guid.NewGuid();

            // The fragment only creates the component. Registration and the creating hook run
            // later, when Blazor captures the instance.
            RenderFragment yeniPage = builder =>
            {
                int i = 0;
                builder.OpenComponent<TPage>(i++);
                // Order inside the capture: set identity and parameters, register in PageSingle
                // and PageContents, re-render, await OnCreatingPage, then hide the loader and save
                // the layout.
                builder.AddComponentReferenceCapture(i++, async (pageRef) =>
                {
                    ITabLayoutPage page = (ITabLayoutPage)pageRef;

                    page.GUID = pageGuid;
                    page.PageParameters = pageParams;
                    page.Parent = parent;
                    page.FromPopup = false;

                    // SinglePage is read from the live instance, so the single-instance rule can
                    // take effect only after the first instance has been captured.
                    if (page.SinglePage)
                    {
                        PageSingle.TryAdd(page.GUID, typeof(TPage));
                    }

                    // Added before OnCreatingPage runs, so the hook and any lookups it makes can
                    // already find the page by GUID.
                    PageContents.TryAdd(pageGuid, page);

                    // Re-renders so the markup depending on PageContents, such as titles and
                    // footers, sees the new instance.
                    await InvokeAsync(StateHasChanged);

                    await page.OnCreatingPage(CreateCreatingEvent(pageGuid, pageParams, parent));

                    // Hiding the loader and saving run on the renderer's context. RefreshLayout
                    // writes the session only after the first render.
                    await InvokeAsync(async () =>
                    {
                        await LoadingManager.Hide();
                        await RefreshLayout();
                        StateHasChanged();
                    });
                });
                builder.CloseComponent();
            };

            // New tabs take key max+1, so they open after the last tab even when gaps exist, e.g.
            // keys {0,3} give 4.
            int pagesMax = 0;
            if (Pages.Count > 0)
            {
                pagesMax = Pages.Keys.Max() + 1;
            }

            Pages.Add(pagesMax, pageGuid);
            PageFragments.Add(pageGuid, yeniPage);

            // Selects the new tab by its key, which is the current maximum.
            SelectedIndex = Pages.Keys.Max();

            await InvokeAsync(StateHasChanged);

            // A fresh object reference is sent on each open so the script can call OnDragDropped
            // on this instance.
            DotNetObjectReference<TabPageLayout> dotNetReference = DotNetObjectReference.Create(this);
            // Fire and forget: the open does not wait for the script, and any error from it is
            // discarded.
            _ = InvokeAsync(async () =>
            {
                try
                {
                    await JS.InvokeVoidAsync("window.setDraggableTabs", dotNetReference);
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Returns the first tab instance of TPage or a derived type, and null when none is
        /// captured. Popups are not searched.
        /// </summary>
        public TPage? GetOpenPageInstance<TPage>() where TPage : class, ITabLayoutPage
            => PageContents.Values.FirstOrDefault(p => p is TPage) as TPage;

        /// <summary>
        /// Drops every popup at once without raising OnClosingPage, so pages cannot cancel this.
        /// PopupIndex is left as it was.
        /// </summary>
        public async Task ClosePopups()
        {
            PopupPages.Clear();
            PopupContents.Clear();
            PopupFragments.Clear();

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Acts on the selected tab, not on a popup. It is the page that popups send selections
        /// back to.
        /// </summary>
        public async Task ClearPopupData()
        {
            var context = GetCurrentPage();
            if (context != null)
            {
                await context.ClearPopupSelectedFunctions();
            }
        }

        /// <summary>
        /// Delivers data from a popup to the selected tab page. Nothing happens when no tab
        /// instance is selected.
        /// </summary>
        public async Task SendPopupData<TData>(TData data)
        {
            var context = GetCurrentPage();
            if (context != null)
            {
                await context.OnPopupItemSelected<TData>(data);
            }
        }

        /// <summary>
        /// Only tabs are found. For a popup or an unknown page, GetPageIndex is null and the
        /// selection stays, but the layout is still saved and observers are notified.
        /// </summary>
        public async Task ShowPage(ITabLayoutPage page)
        {
            int? existingPageIndex = GetPageIndex(page);

            if (existingPageIndex != null)
                SelectedIndex = (int)existingPageIndex;

            await RefreshLayout();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Returns to the parent tab and closes this page with the usual closing events. When the
        /// parent is not an open tab, nothing is closed.
        /// </summary>
        public async Task ShowBackPage(ITabLayoutPage page)
        {

            if (page.Parent != null)
            {
                int? existingPageIndex = GetPageIndex(page.Parent);

                if (existingPageIndex != null)
                {
                    SelectedIndex = (int)existingPageIndex;
                    // The parent is selected before the close, so RefreshPages afterwards keeps
                    // the parent active by GUID.
                    await ClosePage(page, true);
                }
            }

            await RefreshLayout();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Tries to close every tab and returns false if any page cancelled. Cancelled pages stay
        /// open while the others still close.
        /// </summary>
        public async Task<bool> CloseAllPage()
        {
            bool sonuc = true;

            // Iterates a copy of the keys because entries are removed inside the loop.
            foreach (int key in Pages.Keys.ToArray())
            {
                var pageId = Pages[key];
                if (PageContents.TryGetValue(pageId, out var page))
                {
                    // question is false, so pages are told not to ask the user to confirm.
                    // OnClosingAnyPage is not raised in this path.
                    var eventObj = CreateClosingEvent(pageId, key, false);

                    await page.OnClosingPage(eventObj);
                    if (eventObj.Cancel)
                    {
                        sonuc = false;
                        continue;
                    }

                    // Dispose is called on the page only in this method; the other close paths
                    // just drop their references.
                    page.Dispose();

                    Pages.Remove(key);
                    PageContents.Remove(pageId);
                    PageFragments.Remove(pageId);
                    PageSingle.Remove(pageId);
                }
            }

            // RefreshLayout saves the keys before compaction; SetSessionLayout below stores them
            // again after RefreshPages has renumbered them.
            await RefreshLayout();

            await RefreshPages();

            await SetSessionLayout(GetLocalLayout());

            return sonuc;
        }

        /// <summary>
        /// Closes the topmost popup, the one at PopupIndex, and returns false only when that page
        /// cancels its OnClosingPage. OnClosingAnyPage is not raised here.
        /// </summary>
        private async Task<bool> ClickClosePopup()
        {
            // When PopupIndex has no entry, nothing is removed, but the index is still adjusted
            // below.
            var sonuc = PopupPages.TryGetValue(PopupIndex, out var popupGuid);

            bool indexDusur = false;
            // Decided before removal: with PopupIndex 0 the last popup is closing, so the selected
            // tab's popup data is cleared instead of the index moving.
            if (PopupIndex > 0)
            {
                indexDusur = true;
            }
            else
            {
                indexDusur = false;
            }

            if (sonuc)
            {
                var eventObj = CreateClosingEvent(popupGuid, PopupIndex, true);

                // A popup whose reference was never captured closes without any event.
                if (PopupContents.TryGetValue(popupGuid, out var page))
                {
                    await page.OnClosingPage(eventObj);
                    if (eventObj.Cancel)
                    {
                        return false;
                    }
                }

                // Example: popups {0,1} with PopupIndex 1 remove key 1, and PopupIndex becomes 0
                // below.
                PopupPages.Remove(PopupIndex);
                PopupContents.Remove(popupGuid);
                PopupFragments.Remove(popupGuid);
            }

            if (indexDusur)
            {
                PopupIndex = PopupIndex - 1;
            }
            else
            {
                // Not awaited; the clear runs on its own while the method re-renders.
                _ = ClearPopupData();
            }

            await InvokeAsync(StateHasChanged);

            return true;
        }

        /// <summary>
        /// Closes the tab at this key. The page gets OnClosingPage, then every open tab, itself
        /// included, gets one shared OnClosingAnyPage event, and any Cancel stops the close with
        /// false.
        /// </summary>
        public async Task<bool> ClosePage(int index)
        {
            if (Pages.TryGetValue(index, out var pageId))
            {
                // Built before the instance lookup. When the instance is not captured yet, the tab
                // is removed without events.
                var eventObj = CreateClosingEvent(pageId, index);

                var page = GetPage(pageId);

                if (page != null)
                {
                    await page.OnClosingPage(eventObj);
                    if (eventObj.Cancel)
                    {
                        return false;
                    }

                    // One event object goes to all pages, so a Cancel set by an earlier page is
                    // seen right after its call and stops the loop.
                    var anyClosingEvent = CreateAnyClosingEvent(pageId, index);
                    foreach (var anyPage in PageContents.Values)
                    {
                        await anyPage.OnClosingAnyPage(anyClosingEvent);
                        if (anyClosingEvent.Cancel)
                        {
                            return false;
                        }
                    }
                }

                // Entries are removed from all four tab dictionaries so no stale GUID is left. An
                // unknown index skips this, yet still saves and returns true.
                Pages.Remove(index);
                PageContents.Remove(pageId);
                PageFragments.Remove(pageId);
                PageSingle.Remove(pageId);

            }
            // Saves the layout, renumbers keys so SelectedIndex falls on a valid tab, then saves
            // again with the new keys.
            await RefreshLayout();
            await RefreshPages();
            await SetSessionLayout(GetLocalLayout());
            return true;
        }
        /// <summary>
        /// Same close sequence as the index overload, started from the GUID. Only pages that both
        /// have a captured instance and are in Pages are closed. Other GUIDs just trigger a refresh
        /// and return true.
        /// </summary>
        public async Task<bool> ClosePage(Guid id)
        {
            if (PageContents.TryGetValue(id, out var page))
            {
                var foundPage = Pages.Where(pair => pair.Value == id);

                if (foundPage.Count() > 0)
                {
                    var index = foundPage.First().Key;
                    var eventObj = CreateClosingEvent(id, index);
                    await page.OnClosingPage(eventObj);
                    if (eventObj.Cancel)
                    {
                        return false;
                    }

                    var anyClosingEvent = CreateAnyClosingEvent(id, index);
                    foreach (var anyPage in PageContents.Values)
                    {
                        await anyPage.OnClosingAnyPage(anyClosingEvent);
                        if (anyClosingEvent.Cancel)
                        {
                            return false;
                        }

                    }

                    Pages.Remove(index);
                    PageContents.Remove(id);
                    PageFragments.Remove(id);
                    PageSingle.Remove(id);
                }
            }
            await RefreshLayout();
            await RefreshPages();
            await SetSessionLayout(GetLocalLayout());
            return true;
        }
        /// <summary>
        /// Closes a tab by instance, or a popup when it is not a tab and FromPopup is set. With
        /// closingPageEvent false, neither closing event is raised, so no page can veto the close.
        /// </summary>
        public async Task<bool> ClosePage(ITabLayoutPage page, bool closingPageEvent = true)
        {
            var foundPages = PageContents.Where(pair => pair.Value == page);
            if (foundPages.Count() != 0)
            {
                var pageId = foundPages.First().Key;

                var foundPagesId = Pages.Where(pair => pair.Value == pageId);

                if (foundPagesId.Count() > 0)
                {
                    var index = foundPagesId.First().Key;
                    var eventObj = CreateClosingEvent(pageId, index);

                    // When the event is skipped, no page has set Cancel on eventObj.
                    if (closingPageEvent)
                    {
                        await page.OnClosingPage(eventObj);
                    }
                    if (eventObj.Cancel)
                    {
                        return false;
                    }

                    if (closingPageEvent)
                    {
                        var anyClosingEvent = CreateAnyClosingEvent(pageId, index);
                        foreach (var anyPage in PageContents.Values)
                        {
                            await anyPage.OnClosingAnyPage(anyClosingEvent);
                            if (anyClosingEvent.Cancel)
                            {
                                return false;
                            }
                        }
                    }

                    Pages.Remove(index);
                    PageContents.Remove(pageId);
                    PageFragments.Remove(pageId);
                    PageSingle.Remove(pageId);
                }
            }
            else if (page.FromPopup)
            {
                //Popup temizlik
                var foundPopups = PopupPages.Where(pair => pair.Value == page.GUID);

                // The popup's OnClosingAnyPage goes to tab pages only, since the loop walks
                // PageContents.
                if (foundPopups.Count() > 0)
                {
                    var eventObj = CreateClosingEvent(page.GUID, foundPopups.First().Key);
                    await page.OnClosingPage(eventObj);
                    if (eventObj.Cancel)
                    {
                        return false;
                    }

                    var anyClosingEvent = CreateAnyClosingEvent(page.GUID, foundPopups.First().Key);
                    foreach (var anyPage in PageContents.Values)
                    {
                        await anyPage.OnClosingAnyPage(anyClosingEvent);
                        if (anyClosingEvent.Cancel)
                        {
                            return false;
                        }
                    }

                    // Example: popups {0,1,2}, PopupIndex 2, closing key 1: key 1 is removed and
                    // PopupIndex becomes 1. RefreshPopups then rekeys {0,2} to {0,1}, so index 1
                    // points to the former key 2.
                    PopupPages.Remove(foundPopups.First().Key);
                    PopupContents.Remove(page.GUID);
                    PopupFragments.Remove(page.GUID);

                    PopupIndex--;

                    // Returns here, so a popup close does not save the tab layout.
                    await RefreshPopups();
                    return true;
                }

            }
            await RefreshLayout();
            await RefreshPages();
            await SetSessionLayout(GetLocalLayout());
            return true;
        }

        /// <summary>
        /// Removes and re-adds the same index and GUID, then re-renders the layout. Unknown indexes
        /// or uncaptured pages do nothing. The result is always true.
        /// </summary>
        public async Task<bool> RefreshPage(int index)
        {
            if (Pages.TryGetValue(index, out var pageId))
            {
                var componentPage = GetPage(pageId);

                if (componentPage != null)
                {
                    // The page's GUID is the key the entry was found under, so the mapping ends as
                    // it was.
                    Pages.Remove(index);
                    Pages.Add(index, componentPage.GUID);
                    await InvokeAsync(StateHasChanged);
                }
            }

            return true;
        }

        /// <summary>
        /// GUID version of RefreshPage: same remove, re-add and re-render, and true on every path.
        /// </summary>
        public async Task<bool> RefreshPage(Guid id)
        {
            if (PageContents.TryGetValue(id, out var page))
            {
                var foundPages = Pages.Where(pair => pair.Value == id);

                if (foundPages.Count() > 0)
                {
                    var index = foundPages.First().Key;
                    Pages.Remove(index);
                    Pages.Add(index, id);
                    await InvokeAsync(StateHasChanged);
                }
            }

            return true;
        }

        /// <summary>
        /// Instance version of RefreshPage. The page is found by reference in PageContents, so
        /// popups are never matched.
        /// </summary>
        public async Task<bool> RefreshPage(ITabLayoutPage page)
        {
            var foundPages = this.PageContents.Where(pair => pair.Value == page);

            if (foundPages.Count() != 0)
            {
                var pageId = foundPages.First().Key;

                var foundPagesId = Pages.Where(pair => pair.Value == pageId);

                if (foundPagesId.Count() > 0)
                {
                    var index = foundPagesId.First().Key;
                    Pages.Remove(index);
                    Pages.Add(index, page.GUID);
                    await InvokeAsync(StateHasChanged);
                }
            }

            return true;
        }

        /// <summary>
        /// Any exception during lookup gives null, so callers such as toolbars need not guard
        /// against a bad SelectedIndex.
        /// </summary>
        public ITabLayoutPage? GetActivePage()
        {
            try
            {
                return GetCurrentPage();
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Sends the footer button type to the selected tab page. When no instance is selected, the
        /// click is ignored.
        /// </summary>
        protected async Task FooterComponenetCliced(TabLayoutFooterButtonType type)
        {
            var page = GetCurrentPage();

            if (page != null)
            {
                await page.OnFooterButtonClicked(CreateFooterComponentClicked(type));
            }
        }

        /// <summary>
        /// Builds the Back and Save footer as a fragment. A button is left out when
        /// EnumHelper.FindFromEnum reports its type in ignoreComponents.
        /// </summary>
        protected RenderFragment GetSavePageButtons(TabLayoutFooterButtonType ignoreComponents)
        {
            return builder =>
            {
                int index = 0;
                builder.OpenElement(index++, "div");
                builder.AddAttribute(index++, "class", "align-items-center d-flex flex-wrap py-5");

                // Back and Save share the running sequence counter, so the numbers each button
                // gets depend on whether Back was emitted.
                if (!EnumHelper.FindFromEnum(ignoreComponents, TabLayoutFooterButtonType.Back))
                {
                    builder.OpenComponent<DxButton>(index++);
                    builder.AddComponentParameter(index++, "CssClass", "align-items-center btn btn-active-primary d-flex justify-content-center mx-1");
                    builder.AddComponentParameter(index++, "style", "min-width: 80px;");
                    builder.AddComponentParameter(index++, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => FooterComponenetCliced(TabLayoutFooterButtonType.Back)));
                    // The inner markup uses its own builder, so its fixed sequence numbers are
                    // separate from the outer counter.
                    builder.AddAttribute(index++, "ChildContent", (RenderFragment<RenderFragment>)((context) => (__builder) =>
                    {
                        __builder.AddMarkupContent(37, "<span class=\"dxbl-image fs-2x la-angle-left las me-1\" aria-hidden=\"true\"></span>\r\n                        ");
                        __builder.AddMarkupContent(38, "<span class=\"m-0\">Geri</span>");
                    }));
                    builder.CloseComponent();
                }

                if (!EnumHelper.FindFromEnum(ignoreComponents, TabLayoutFooterButtonType.Save))
                {
                    builder.OpenComponent<DxButton>(index++);
                    builder.AddComponentParameter(index++, "CssClass", "align-items-center btn btn-active-success d-flex justify-content-center mx-1");
                    builder.AddComponentParameter(index++, "style", "min-width: 80px;");
                    builder.AddComponentParameter(index++, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => FooterComponenetCliced(TabLayoutFooterButtonType.Save)));
                    builder.AddAttribute(index++, "ChildContent", (RenderFragment<RenderFragment>)((context) => (__builder) =>
                    {
                        __builder.AddMarkupContent(40, "<span class=\"dxbl-image fs-2x fas fa-save me-1\" aria-hidden=\"true\"></span>\r\n                        ");
                        __builder.AddMarkupContent(41, "<span class=\"m-0\">Kaydet</span>");
                    }));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            };
        }

        /// <summary>
        /// Builds a footer with a single Delete button that reports
        /// TabLayoutFooterButtonType.Delete to the selected page.
        /// </summary>
        protected RenderFragment GetListPageButtons(TabLayoutFooterButtonType ignoreComponents)
        {
            return builder =>
            {
                int index = 0;
                builder.OpenElement(index++, "div");
                builder.AddAttribute(index++, "class", "align-items-center d-flex flex-wrap py-2");

                builder.OpenComponent<DxButton>(index++);
                builder.AddComponentParameter(index++, "CssClass", "btn btn-active-danger d-flex flex-column py-3 mx-1");
                builder.AddComponentParameter(index++, "style", "min-width: 80px;");
                builder.AddComponentParameter(index++, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => FooterComponenetCliced(TabLayoutFooterButtonType.Delete)));
                builder.AddAttribute(index++, "ChildContent", (RenderFragment<RenderFragment>)((context) => (__builder) =>
                {
                    __builder.AddMarkupContent(23, "<span class=\"dxbl-image fas fa-minus fs-2tx mb-3\" aria-hidden=\"true\"></span>\r\n                    ");
                    __builder.AddMarkupContent(24, "<span class=\"m-0\">Sil</span>");
                }));
                builder.CloseComponent();

                builder.CloseElement();
            };
        }

        /// <summary>
        /// Renders the page's own footer fragment with a context that wraps this layout. It returns
        /// null when the page defines none.
        /// </summary>
        protected RenderFragment GetCustomButtons(ITabLayoutPage page)
        {
            return page.FooterFragment?.Invoke(new TabPageLayoutFooterCreatingContext(this));
        }

        /// <summary>
        /// The selected tab's instance, or null when SelectedIndex has no key or its reference is
        /// not captured yet. Popups are never returned.
        /// </summary>
        protected ITabLayoutPage? GetCurrentPage()
        {
            return GetPage(SelectedIndex);
        }
        protected ITabLayoutPage? GetPage(int index)
        {
            if (!Pages.TryGetValue(index, out var guid)) { return null; }

            return GetPage(guid);
        }
        protected ITabLayoutPage? GetPage(Guid guid)
        {
            if (!PageContents.TryGetValue(guid, out var page)) { return null; }

            return page;
        }
        /// <summary>
        /// Finds a tab's key by instance. Comparison is by reference, and null means the page is
        /// not a captured tab.
        /// </summary>
        protected int? GetPageIndex(ITabLayoutPage page)
        {
            var foundPages = this.PageContents.Where(pair => pair.Value == page);

            if (foundPages.Count() == 0) { return null; }

            var pageId = foundPages.First().Key;

            return GetPageIndex(pageId);
        }
        /// <summary>
        /// Returns the key of the first Pages entry holding this GUID, or null.
        /// </summary>
        protected int? GetPageIndex(Guid guid)
        {
            var foundPagesId = this.Pages.Where(pair => pair.Value == guid);

            if (foundPagesId.Count() == 0) { return null; }

            return foundPagesId.First().Key;
        }

        /// <summary>
        /// Closing events default to question true. CloseAllPage passes false so pages skip their
        /// confirmation.
        /// </summary>
        protected TabLayoutClosingPageEventArgs CreateClosingEvent(Guid guid, int index, bool question = true)
        {
            return new(this)
            {
                GUID = guid,
                Index = index,
                AskQuesiton = question
            };
        }
        /// <summary>
        /// Event shared by all open tabs in one close pass; any of them can set Cancel.
        /// </summary>
        protected TabLayoutClosingAnyPageEventArgs CreateAnyClosingEvent(Guid guid, int index, bool question = true)
        {
            return new(this)
            {
                GUID = guid,
                Index = index,
                AskQuesiton = question
            };
        }
        /// <summary>
        /// Sent by RefreshPages with the page's new index after renumbering.
        /// </summary>
        protected TabLayoutRefreshPageEventArgs CreateRefreshEvent(Guid guid, int index)
        {
            return new(this)
            {
                GUID = guid,
                Index = index
            };
        }
        /// <summary>
        /// Parent is null for pages restored from the session layout.
        /// </summary>
        protected TabLayoutCreatingPageEventArgs CreateCreatingEvent(Guid guid, Dictionary<string, object>? parameters, ITabLayoutPage? parent)
        {
            return new(this)
            {
                GUID = guid,
                Parameters = parameters,
                Parent = parent
            };
        }
        protected TabLayoutSelectedEventArgs CreateSelectedEvent(Guid guid, int index)
        {
            return new(this)
            {
                GUID = guid,
                Index = index
            };
        }
        /// <summary>
        /// Carries only the clicked button type; the page reads the rest from its own state.
        /// </summary>
        protected TabLayoutFooterButtonClickedEvent CreateFooterComponentClicked(TabLayoutFooterButtonType type)
        {
            return new(this)
            {
                ButtonType = type
            };
        }

        /// <summary>
        /// Raised through PageChanged each time RefreshLayout runs: after opens, shows, closes and
        /// on disposal.
        /// </summary>
        public event Action OnActiveTabChanged;

        public void PageChanged()
        {
            OnActiveTabChanged?.Invoke();
        }

        /// <summary>
        /// Session key per user, database and company taken from the token's claims. A missing
        /// claim counts as "?", so tokens that lack the same claims share one key.
        /// </summary>
        protected string GetKey()
        {
            string? key = null;

            // Without a token, every user gets the same fixed key from the fallback below.
            var token = sessionManager.Token;

            if (token is not null)
            {
                string? userId = (token.Claims.FirstOrDefault(claim => claim.Type == "userid")?.Value ?? "?");

                // Example: claims userid u1, databaseid d2, compid c3 give "u1-d2-c3" before it
                // goes through MD5.TextToMD5.
                key = userId + "-";
                key += (token.Claims.FirstOrDefault(claim => claim.Type == "databaseid")?.Value ?? "?") + "-";
                key += (token.Claims.FirstOrDefault(claim => claim.Type == "compid")?.Value ?? "?");

                key = MD5.TextToMD5(key, "usr-" + userId + "-tablyt");
            }

            // Used when there is no token.
            return key ?? MD5.TextToMD5("???", "usr-?NONE?-tablyt");
        }

        /// <summary>
        /// JSON shape of the saved layout: the selected key plus one entry per captured tab.
        /// </summary>
        private class LayoutData
        {
            public int SelectedIndex { set; get; }
            public List<LayoutPageData> Pages { set; get; } = new();

            public class LayoutPageData
            {
                public int Index { set; get; }

                public string PageTypeFullName { set; get; } = "NONE";
                public string Title { set; get; } = "";

                public Guid? Parent { set; get; }
                public Guid GUID { set; get; }

                public Dictionary<string, object>? PageParameters { set; get; } = new();

                public TabPageFooterType FooterType { set; get; }
                public TabLayoutFooterButtonType IgnoreFooterButtons { set; get; }

                /// <summary>
                /// Copies a page's state for saving. Only the parent's GUID is kept, and the type's
                /// full name is what SetLocalLayout looks up to recreate the page.
                /// </summary>
                public static LayoutPageData GetPageData(ITabLayoutPage page, int index = 0) => new()
                {
                    PageTypeFullName = page.GetType().FullName ?? "NONE",
                    Index = index,
                    Parent = page.Parent?.GUID,
                    GUID = page.GUID,
                    Title = page.Title,
                    FooterType = page.FooterType,
                    IgnoreFooterButtons = page.IgnoreFooterButtons,
                    PageParameters = page.PageParameters
                };
            }
        }

        /// <summary>
        /// Serializes the tabs with their current keys. Tabs whose instance is not captured yet are
        /// left out.
        /// </summary>
        protected string GetLocalLayout()
        {
            LayoutData layout = new();

            layout.SelectedIndex = SelectedIndex;

            foreach (var key in Pages.Keys)
            {
                var pageId = Pages[key];

                if (PageContents.TryGetValue(pageId, out var page))
                {
                    layout.Pages.Add(LayoutData.LayoutPageData.GetPageData(page, key));
                }
            }

            return JsonConvert.SerializeObject(layout);
        }
        /// <summary>
        /// Rebuilds tabs from saved JSON: entries are sorted by saved Index, and each type is found
        /// by full name among the entry assembly's types. Any exception leaves the layout as far as
        /// it got.
        /// </summary>
        protected async Task SetLocalLayout(string layoutJson)
        {
            try
            {
                var layout = JsonConvert.DeserializeObject<LayoutData>(layoutJson);

                if (layout != null)
                {
                    // Only types defined in the entry assembly can be restored. Entries whose type
                    // is not found there are skipped.
                    var assembly = Assembly.GetEntryAssembly();

                    if (assembly is not null)
                    {
                        var layoutPageDatas = layout!.Pages;

                        // Sorting keeps the saved left-to-right order, because keys are handed out
                        // in this loop's order.
                        layoutPageDatas.Sort((left, right) => left.Index.CompareTo(right.Index));

                        foreach (var item in layoutPageDatas)
                        {
                            Type? pageType = assembly?.DefinedTypes.FirstOrDefault(type => type.FullName == item.PageTypeFullName);

                            if (pageType != null)
                            {
                                // The saved GUID is reused, so the restored page keeps the
                                // identity it was saved with.
                                var pageGuid = item.GUID;

                                RenderFragment yeniPage = builder =>
                                {
                                    int i = 0;
                                    // The type is known only at run time, so the non-generic
                                    // OpenComponent is used.
                                    builder.OpenComponent(i++, pageType);
                                    builder.AddComponentReferenceCapture(i++, (pageRef) =>
                                    {
                                        ITabLayoutPage page = (ITabLayoutPage)pageRef;
                                        page.GUID = pageGuid;
                                        page.PageParameters = item.PageParameters;

                                        // OnCreatingPage is not awaited here and runs before the
                                        // page is registered in PageSingle and PageContents.
                                        page.OnCreatingPage(CreateCreatingEvent(pageGuid, item.PageParameters, null));

                                        if (page.SinglePage)
                                        {
                                            PageSingle.TryAdd(page.GUID, pageType);
                                        }

                                        PageContents.TryAdd(pageGuid, page);
                                    });
                                    builder.CloseComponent();
                                };

                                // Keys are assigned as max+1 in sorted order, so saved keys
                                // {0,2,5} come back as {0,1,2}.
                                int pagesMax = 0;
                                if (Pages.Count > 0)
                                {
                                    pagesMax = Pages.Keys.Max() + 1;
                                }

                                Pages.Add(pagesMax, pageGuid);
                                PageFragments.Add(pageGuid, yeniPage);
                            }
                        }

                        // The saved SelectedIndex is applied as stored. RefreshPages after the
                        // first render clamps it when it no longer names a tab.
                        SelectedIndex = layout.SelectedIndex;

                        await InvokeAsync(StateHasChanged);

                        await Task.Factory.StartNew(async () =>
                        {
                            _ = PageContents;
                            return;
                        });
                        // Awaited here, unlike in OpenPage, so a script error goes to the catch
                        // and ends the restore.
                        await JS.InvokeVoidAsync("window.setDraggableTabs", DotNetObjectReference.Create(this));
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the stored string under GetKey() and reverses it with MD5.MD5ToText, using
        /// GetKey() plus "tabcntnt" as the key. Any exception gives "".
        /// </summary>
        protected async Task<string?> GetSessionLayout()
        {
            string? encrepted = await sessionManager.GetAsync<string>(GetKey());

            string? result;

            try
            {
                result = MD5.MD5ToText(encrepted, GetKey() + "tabcntnt");
            }
            catch
            {
                result = "";
            }

            return result;
        }

        /// <summary>
        /// Null deletes the stored entry; any other text is stored after MD5.TextToMD5 with the
        /// same key that GetSessionLayout uses. This method does not check the rendered flag.
        /// </summary>
        protected async Task SetSessionLayout(string? layoutJson)
        {
            if (!SaveAndLoadPages) { return; }

            if (layoutJson == null)
                await sessionManager.DeleteAsync(GetKey());
            else
                await sessionManager.SetAsync(GetKey(), MD5.TextToMD5(layoutJson, GetKey() + "tabcntnt"));
        }

        [Inject]
        private IJSRuntime JS { get; set; }

        [Inject]
        ITabLayoutSessionManager sessionManager { get; set; }

        [Inject]
        TabLayoutManager TabPageManager { get; set; }

        [Inject]
        IStringLocalizer<Resources.Resource> Localizer { set; get; }

        [Inject]
        private PermissionManager permissionManager { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        ShortcutManager ShortcutManager { set; get; }
        /// <summary>
        /// Shown and hidden around the creation of a new tab in OpenPage.
        /// </summary>
        [Inject]
        private LoadingManager LoadingManager { get; set; }

        /// <summary>
        /// Saves the final layout and raises OnActiveTabChanged when the component is disposed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await RefreshLayout();
        }

        /// <summary>
        /// Notifies subscribers, then writes the session only after the first render. Zero tabs
        /// deletes the stored layout; otherwise the current layout is saved.
        /// </summary>
        private async Task RefreshLayout()
        {
            PageChanged();

            if (SaveAndLoadPages && rendered)
            {
                // An empty layout is removed, not saved, so the next first render restores
                // nothing.
                if (Pages.Count == 0)
                {
                    await SetSessionLayout(null);
                }
                else
                {
                    await SetSessionLayout(GetLocalLayout());
                }
            }
        }
    }
}
