/*
 * Registry of data-loading delegates keyed by model type, or by type and column name for searches.
 * Select boxes call it to list, fetch or search models without knowing how the data is obtained.
 * Registration uses TryAdd, so the first delegate for a key wins and later ones are ignored
 * without notice. Every lookup returns null, or false for the checks, when nothing is registered.
 * The as casts also give null when a delegate returns an object of another type.
 */
using QUAVINEXModels.Interfaces;

namespace Client.Components.Utilities;

public class SelectBoxManager
{
    public void AddAction(Type type, Func<object?> func)
    {
        actions.TryAdd(type, func);
    }

    public void AddSearchAction((Type,string) param, Func<string, object?> func)
    {
        searchActions.TryAdd(param, func);
    }

    public void AddGetAction(Type type, Func<int, object?> func)
    {
        getActions.TryAdd(type, func);
    }

    /// <summary>
    /// Stored apart from the single-id overload, so registering one does not make the other's Get
    /// or HasGetEndpoint succeed.
    /// </summary>
    public void AddGetAction(Type type, Func<int, int, object?> func)
    {
        getSiraActions.TryAdd(type, func);
    }

    public void AddInputGetAction(Type type, Func<object?, object?> func)
    {
        InputGetActions.TryAdd(type, func);
    }

    public List<TModel>? GetList<TModel>() where TModel : class, IBYMApiModel
    {
        actions.TryGetValue(typeof(TModel), out Func<object?>? func);
        // The delegate must return a List<TModel> itself; an array or a list of a base type gives
        // null.
        return func?.Invoke() as List<TModel>;
    }

    public TModel? Get<TModel>(int id) where TModel : class, IBYMApiModel
    {
        getActions.TryGetValue(typeof(TModel), out Func<int, object?>? func);
        return func?.Invoke(id) as TModel;
    }

    public TModel? Get<TModel>(int id, int sira) where TModel : class, IBYMApiModel
    {
        getSiraActions.TryGetValue(typeof(TModel), out Func<int, int, object?>? func);
        return func?.Invoke(id, sira) as TModel;
    }

    public TModel? GetFromInput<TModel>(object inputValue) where TModel : class, IBYMApiModel
    {
        InputGetActions.TryGetValue(typeof(TModel), out Func<object?, object?>? func);
        return func?.Invoke(inputValue) as TModel;
    }

    public bool CheckSearch<TModel>(string columnName) where TModel : class, IBYMApiModel
    {
        return searchActions.TryGetValue((typeof(TModel), columnName), out _);
    }

    public TModel? GetSearch<TModel>(string columnName, string param) where TModel : class, IBYMApiModel
    {
        searchActions.TryGetValue((typeof(TModel), columnName), out Func<string,object?>? func);
        return func?.Invoke(param) as TModel;
    }

    public bool HasGetEndpoint<TModel>() where TModel : class, IBYMApiModel
    {
        return getActions.TryGetValue(typeof(TModel), out _);
    }

    private Dictionary<Type, Func<object?>> actions = [];
    private Dictionary<(Type, string), Func<string, object?>> searchActions = [];
    private Dictionary<Type, Func<int, object?>> getActions = [];
    private Dictionary<Type, Func<int, int, object?>> getSiraActions = [];
    private Dictionary<Type, Func<object?, object?>> InputGetActions = [];
}
