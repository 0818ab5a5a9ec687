/*
 * Three data-source classes that pass the load function and base URI straight to
 * GridDevExtremeDataSource and add only a SelectBox property typed to one select-box component.
 * The number of type arguments picks the pairing: one model, a model plus a page, or a model, a
 * grid row model and a page.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using QUAVINEXModels.Interfaces;
using Client.Components.Models;
using Client.Components.Interface;

namespace Client.Components.General.Y_Grid;

public class QuavinexSelectBoxGridDataSource<TModel>(
    Func<Uri, CancellationToken, Task<Stream>> loadFunc,
    Uri baseUri) : GridDevExtremeDataSource<TModel>(loadFunc, baseUri) where TModel : class, IBYMApiModel, new()
{
    /// <summary>
    /// Settable after construction; nothing in this class reads it.
    /// </summary>
    public ModernSelectBox<TModel>? SelectBox { get; set; }
}

public class QuavinexSelectBoxGridDataSource<TModel, TPage>(
    Func<Uri, CancellationToken, Task<Stream>> loadFunc,
    Uri baseUri) : GridDevExtremeDataSource<TModel>(loadFunc, baseUri)
    where TModel : class, IBYMApiModel, new()
    where TPage : ComponentBase, ITabLayoutPage
{
    public ModernPageSelectBox<TModel, TPage>? SelectBox { get; set; }
}

/// <summary>
/// Rows are loaded as TGridDataModel, while TModel appears only in the type of SelectBox.
/// </summary>
public class QuavinexSelectBoxGridDataSource<TModel, TGridDataModel, TPage>(
    Func<Uri, CancellationToken, Task<Stream>> loadFunc,
    Uri baseUri) : GridDevExtremeDataSource<TGridDataModel>(loadFunc, baseUri)
    where TModel : class, IBYMApiModel, new()
    where TGridDataModel : class, IBYMApiModel, new()
    where TPage : ComponentBase, ITabLayoutPage
{
    public ModernPageSelectBox_1<TModel, TGridDataModel, TPage>? SelectBox { get; set; }
}
