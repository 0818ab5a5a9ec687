/*
 * Keeps change listeners per page and calls them on demand. The page is the Type that
 * ComponentsHelper.GetCurrentPage returns at each call, so subscribing, unsubscribing and
 * notifying act only on the page current at that moment. All three do nothing when no page is
 * reported.
 */
using Client.Components.Utilities;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Client.Utilities;

public class GridViewTemplateStateService
{
    public ComponentsHelper ComponentsHelper { get; set; }

    private readonly ConcurrentDictionary<Type, ConcurrentBag<Action>> _listeners = new();
    private readonly ILogger<GridViewTemplateStateService>? _logger;

    public GridViewTemplateStateService(ComponentsHelper componentsHelper, ILogger<GridViewTemplateStateService>? logger = null)
    {
        ComponentsHelper = componentsHelper;
        _logger = logger;
    }

    public void Subscribe(Action listener)
    {
        Type currentPage = ComponentsHelper.GetCurrentPage?.Invoke();
        if (currentPage == null) return;

        _listeners.AddOrUpdate(currentPage, _ => [listener], (_, existing) =>
        {
            existing.Add(listener);
            return existing;
        });
    }

    public void Unsubscribe(Action listener)
    {
        Type currentPage = ComponentsHelper.GetCurrentPage?.Invoke();
        if (currentPage == null) return;

        if (_listeners.TryGetValue(currentPage, out var pageListeners))
        {
            // A ConcurrentBag cannot remove a chosen item, so the page's bag is rebuilt without
            // every entry equal to the listener.
            var updated = new ConcurrentBag<Action>(pageListeners.Where(a => a != listener));
            _listeners[currentPage] = updated;
        }
    }

    public void NotifyStateChanged()
    {
        Type currentPage = ComponentsHelper.GetCurrentPage?.Invoke();
        if (currentPage == null) return;

        if (_listeners.TryGetValue(currentPage, out var pageListeners))
        {
            // Each listener runs in its own try block, so one that throws is logged when a logger
            // exists and the rest still run.
            foreach (var listener in pageListeners)
            {
                try
                {
                    listener?.Invoke();
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "A grid template state listener failed.");
                }
            }
        }
    }
}
