// Stands in for DevExpress Blazor: a remote grid data source read through the caller's load function.
using System.Text.Json;

namespace DevExpress.Blazor;

internal interface IGridRemoteSource
{
    Type ItemType { get; }
    Task<(List<object> Rows, int Total)> LoadAsync(int skip, int take, CancellationToken token);
}

public class GridDevExtremeDataSource<T> : IGridRemoteSource
{
    static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);
    readonly Func<Uri, CancellationToken, Task<Stream>> _loadFunc;
    readonly Uri _baseUri;

    public GridDevExtremeDataSource(Func<Uri, CancellationToken, Task<Stream>> loadFunc, Uri baseUri) { _loadFunc = loadFunc; _baseUri = baseUri; }

    Type IGridRemoteSource.ItemType => typeof(T);

    /// <summary>Asks for rows skip..skip+take (take 0: all) and reads {"data":[...],"totalCount":n}.</summary>
    async Task<(List<object>, int)> IGridRemoteSource.LoadAsync(int skip, int take, CancellationToken token)
    {
        var b = new UriBuilder(_baseUri);
        // Only paging and the total count go into the query; DevExpress's source also sends the
        // grid's sort and filter options.
        var q = (take > 0 ? $"skip={skip}&take={take}&" : "") + "requireTotalCount=true";
        b.Query = string.IsNullOrEmpty(b.Query) || b.Query == "?" ? q : b.Query.TrimStart('?') + "&" + q;
        await using var stream = await _loadFunc(b.Uri, token);
        var page = stream == null ? null : await JsonSerializer.DeserializeAsync<Page>(stream, Options, token);
        var rows = page?.Data?.Cast<object>().ToList() ?? new();
        return (rows, page?.TotalCount ?? rows.Count);
    }

    class Page { public List<T> Data { get; set; } public int? TotalCount { get; set; } }
}
