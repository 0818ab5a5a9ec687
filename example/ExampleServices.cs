/*
 * Registers the services the components inject and wires the select box lookups and the
 * saved-filter callbacks of ComponentsHelper to one shared ExampleData. The scoped services are
 * created per scope, and every scope resolves ExampleData from the same singleton.
 */
using Client.Components.Example.Data;
using Client.Components.Interface;
using Client.Components.Utilities;
using Client.Services;
using Client.Utilities;
using QUAVINEXModels.Models.Api;

namespace Client.Components.Example;

/// <summary>
/// The host's part: the services the components inject, with the example's lookups and saved filters.
/// </summary>
public static class ExampleServices
{
    public static IServiceCollection AddExampleServices(this IServiceCollection services)
    {
        services.AddLocalization();
        services.AddDevExpressBlazor();
        // Registered as a singleton, so every scope reads and writes the same stock rows and saved
        // filters.
        services.AddSingleton<ExampleData>();
        services.AddScoped(_ =>
        {
            var manager = new PermissionManager();
            manager.Initialize([], ["stok.ekle", "stok.sil"]);
            return manager;
        });
        services.AddScoped<ShortcutManager>();
        services.AddScoped<LoadingManager>();
        services.AddScoped<MessageBoxManager>();
        services.AddScoped<TabLayoutManager>();
        services.AddScoped<ITabLayoutSessionManager, SessionManager>();
        services.AddScoped(sp =>
        {
            var data = sp.GetRequiredService<ExampleData>();
            var manager = new SelectBoxManager();
            // ToList hands each caller a new list, so changes to that list do not reach Stoklar.
            manager.AddAction(typeof(StokModel), () => data.Stoklar.ToList());
            manager.AddGetAction(typeof(StokModel), id => data.Stoklar.FirstOrDefault(l => l.stok_id == id));
            manager.AddSearchAction((typeof(StokModel), nameof(StokModel.stok_adi)), data.Find);
            // A null input reaches Find as null, which none of the seeded rows match.
            manager.AddInputGetAction(typeof(StokModel), input => data.Find(input?.ToString()));
            return manager;
        });
        services.AddScoped(sp =>
        {
            var data = sp.GetRequiredService<ExampleData>();
            // This tab manager serves GetCurrentPage, which yields null when there is no layout or
            // no active page.
            var tabs = sp.GetRequiredService<TabLayoutManager>();
            // Filter saves return 0 for a duplicate name, deletes report true only when a row was
            // removed, and Excel import always reports 100 percent.
            return new ComponentsHelper
            {
                GetFilterList = (page, grid) => data.Filtreler.Where(l => l.master.sayfaadi == page && l.master.grid == grid).ToList(),
                SetFilterList = data.SaveFilter,
                UpdateFilterList = data.UpdateFilter,
                DeleteFilterList = model => data.Filtreler.RemoveAll(l => l.master.id == model.master.id) > 0,
                ExcelImportStatus = jobId => new ExcelImportStatusModel { percent = 100 },
                GetCurrentPage = () => tabs.GetTabLayout()?.GetActivePage()?.GetType()
            };
        });
        services.AddScoped<GridViewTemplateStateService>();
        return services;
    }
}
