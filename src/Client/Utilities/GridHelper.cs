/*
 * Static helpers for DevExpress grids. The two HTTP methods post the filter list as camel-case
 * JSON to a data-source URL and return the raw response body with a row count. The remaining
 * helpers redirect to login on data-source errors, classify a request URL, colour and fill cells,
 * read the chosen rows, and add context-menu items. Those menu items hide themselves when a
 * permission check fails.
 */
using QUAVINEXModels.Models.Api;
using Client.Components.General;
using Client.Components.Models;
using Client.Components.Utilities;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Client.Utilities;
public static class GridHelper
{
    /// <summary>
    /// Serializes the filters, or an empty array when null, and POSTs them to the URL unchanged;
    /// the count it returns is always -1, so callers get only the body stream.
    /// </summary>
    public static async Task<(Stream, int)> ExecuteDataSourceHttpRequest(Uri url, CancellationToken cancellationToken, HttpClient client, List<Filtre> filters)
    {
        UriBuilder uriBuilder = new UriBuilder(url);
        var filtersJson = JsonSerializer.Serialize(filters?.ToArray() ?? Array.Empty<Filtre>(), new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false
        });

        using var request = new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri);
        request.Content = new StringContent(filtersJson, Encoding.UTF8, "application/json");

        HttpResponseMessage response = await client.SendAsync(request);

        // A 401 or 503 response ends the call with an exception instead of returning a body.
        if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.ServiceUnavailable)
        {
            if (cancellationToken.CanBeCanceled)
            {
                CancellationTokenSource cancellation = new CancellationTokenSource();
                cancellationToken = cancellation.Token;
                cancellation.Cancel();
            }

            throw new Exception("Yetkisiz");
        }

        await response.Content.ReadAsStreamAsync();

        var temp = new { totalCount = 0, data = new List<object>() };
        var deserilizedTemp = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync(), temp);

        return (await response.Content.ReadAsStreamAsync(), -1);
    }
    public static async Task<(Stream, int)> ExecuteDataSourceHttpRequest(Uri url, CancellationToken cancellationToken, HttpClient client, List<Filtre> filters, GridView grid)
    {
        // A URL whose query is a bare '?' has no parameters, so no request is sent and an empty
        // result with count 0 is returned.
        if (url.Query == "?")
        {
            return (new MemoryStream(Encoding.UTF8.GetBytes("{ \"data\": [], \"totalCount\": 0 }")), 0);
        }
        UriBuilder uriBuilder = new UriBuilder(url);
        var filtersJson = JsonSerializer.Serialize(filters?.ToArray() ?? Array.Empty<Filtre>(), new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false
        });

        using var request = new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri);
        request.Content = new StringContent(filtersJson, Encoding.UTF8, "application/json");

        HttpResponseMessage response = await client.SendAsync(request);

        if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.ServiceUnavailable)
        {
            if (cancellationToken.CanBeCanceled)
            {
                CancellationTokenSource cancellation = new CancellationTokenSource();
                cancellationToken = cancellation.Token;
                cancellation.Cancel();
            }

            throw new Exception("Yetkisiz");
        }

        await response.Content.ReadAsStreamAsync();

        var temp = new { totalCount = 0, data = new List<object>() };
        var deserilizedTemp = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync(), temp);

        // The count stays -1 unless the body parsed, its totalCount is non-zero and a grid was
        // passed; e.g. totalCount 25 gives 25, while totalCount 0 still gives -1, not 0.
        int itemCount = -1;
        if (deserilizedTemp is not null && deserilizedTemp.totalCount != 0 && grid != null)
        {
            itemCount = deserilizedTemp?.totalCount ?? -1;
        }

        return (await response.Content.ReadAsStreamAsync(), itemCount);
    }

    /// <summary>
    /// Redirects to auth/login for any data-source exception and marks it handled; the kind of
    /// exception is not checked.
    /// </summary>
    public static void GridException(NavigationManager Navigation, GridCustomDataSourceExceptionHandlerArgs e)
    {
        Navigation.NavigateTo("auth/login");
        e.Handled = true;
    }
    /// <summary>
    /// Plain substring checks on the whole URL: true for grouping requests and for paged loads that
    /// are not count queries, e.g. '?skip=0&amp;take=20' gives true,
    /// '?isCountQuery=true&amp;take=20' gives false and '?skip=0' gives false.
    /// </summary>
    public static bool CheckRequestLoadingState(Uri url)
    {
        //Grouping durumları iptal
        if (url.ToString().Contains("group=") || (!url.ToString().Contains("isCountQuery=true") 
            && url.ToString().Contains("take="))) return true;

        return false;
    }

    /// <summary>
    /// Maps 'success', 'warning' or 'danger' to the matching background class at 75% opacity; any
    /// other value leaves CssClass as it was.
    /// </summary>
    public static void ApplyCssClass(this GridCustomizeElementEventArgs e, string type)
    {
        switch (type)
        {
            case "success":
                e.CssClass = "bg-success bg-opacity-75";
                break;
            case "warning":
                e.CssClass = "bg-warning bg-opacity-75";
                break;
            case "danger":
                e.CssClass = "bg-danger bg-opacity-75";
                break;
        }
    }

    /// <summary>
    /// Prefers the multi-row selection, then the focused row as a one-item list; a null grid gives
    /// an empty list but a grid with neither gives null, so callers must handle both.
    /// </summary>
    public static List<T>? GetSelectedDatas<T>(this GridView grid)
    {
        if (grid == null) return new List<T>();
        var data = grid?.SelectedDataItems;

        if (data != null && data.Count > 0)
            return data.Cast<T>().ToList();

        var focusedItem = (T)grid?.GetFocusedDataItem();

        if (focusedItem != null)
            return new List<T> { focusedItem };

        return null;
    }

    public static RenderFragment GetDefaultGridColumnView(GridDataColumnCellDisplayTemplateContext context, GridView? grid)
    {
        // Columns the grid's render helper reports as right-aligned get 'justify-content-end' so
        // the text sits at the end of the flex row; with a null grid the comparison fails and no
        // class is added.
        return GetDefaultGridColumnView(context.DisplayText, grid?.GetRenderHelper().GetTextAlignmentCssClass(context.DataColumn)== "dxbl-align-right" ? "justify-content-end" : "");
    }

    public static RenderFragment GetDefaultGridColumnView(string text)
    {
        return GetDefaultGridColumnView(text, "");
    }

    /// <summary>
    /// Wraps the text in two nested spans: the outer fills the cell, the inner is a full-height
    /// flex row that centres the text vertically and takes the extra align class.
    /// </summary>
    public static RenderFragment GetDefaultGridColumnView(string text, string align)
    {
        return builder =>
        {
            int sequence = 0;

            builder.OpenElement(sequence++, "span");
            builder.AddAttribute(sequence++, "class", "d-block fs-6 h-100 ps-1 w-100");

            builder.OpenElement(sequence++, "span");
            builder.AddAttribute(sequence++, "class", $"align-items-center d-flex h-100 w-100 {align}");

            builder.AddContent(sequence++, text);

            builder.CloseElement();
            builder.CloseElement();
        };
    }

    /// <summary>
    /// Sets icon, enabled state and group start, then hides the item only when a manager is given,
    /// the permission is not blank and the check fails; the item is added to the menu either way.
    /// </summary>
    public static IContextMenuItem AddCustomItem(this GridCustomizeContextMenuEventArgs args, string text, Action click, string icon, bool enabled, bool group, string permission, PermissionManager manager)
    {
        var item = args.Items.AddCustomItem(text, click);

        item.IconCssClass = icon;
        item.Enabled = enabled;
        item.BeginGroup = group;

        if (manager != null && !string.IsNullOrWhiteSpace(permission) && !manager.HasPermission(permission)) item.Visible = false;

        return item;
    }

    public static IContextMenuItem AddCustomItem(this RowContextMenuArgs args, string text, Action click, string icon = "", bool enabled = true, bool group = false, string permission = "", PermissionManager? manager = null)
    {
        // Without inner event args there is no menu to add to, so null is returned in place of an
        // item.
        if (args.EventArgs is null) return null!;

        return args.EventArgs!.AddCustomItem(text, click, icon, enabled, group, permission, manager);
    }

    public static IContextMenuItem AddCustomItem(this RowContextMenuArgs args, string text, string icon = "", bool enabled = true, bool group = false, string permission = "", PermissionManager? manager = null)
    {
        if (args.EventArgs is null) return null!;

        // Uses a no-op click, so clicking the item itself does nothing; sub-items can be hung
        // under the returned item with the overload below.
        return args.EventArgs!.AddCustomItem(text, () => { }, icon, enabled, group, permission, manager);
    }

    /// <summary>
    /// Adds a sub-item under an existing menu item with the same icon, enabled, group and
    /// permission rules as the grid-level overload.
    /// </summary>
    public static IContextMenuItem AddCustomItem(this IContextMenuItem mainItem, string text, Action click, string icon = "", bool enabled = true, bool group = false, string permission = "", PermissionManager? manager = null)
    {
        var item = mainItem.Items.AddCustomItem(text, click);

        item.IconCssClass = icon;
        item.Enabled = enabled;
        item.BeginGroup = group;

        if (manager != null && !string.IsNullOrWhiteSpace(permission) && !manager.HasPermission(permission)) item.Visible = false;

        return item;
    }
}
