/*
 * Builds lists of GridColumnConfig through fluent calls. GridColumnBuilder wraps a single config,
 * each of its methods writes one or two properties and returns the same builder, and Build hands
 * back that same config object rather than a copy. GridColumnsBuilder creates builders, puts their
 * config into its list at once and then returns the builder, so calls chained after AddColumn
 * still change the entry already in the list. Its Build fills in display templates for columns
 * with a CustomValueProvider and returns the columns sorted by Order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Client.Components.Grid;
using Client.Components.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Client.Components.General.Y_Grid;

public class GridColumnBuilder
{
    /// <summary>
    /// Public and readonly: the reference never changes after construction, but every fluent method
    /// and any outside code can mutate the object it points to.
    /// </summary>
    public readonly GridColumnConfig _config;

    public GridColumnBuilder()
    {
        _config = new GridColumnConfig();
    }

    /// <summary>
    /// Wraps an existing config by reference, so the fluent calls edit the caller's instance
    /// directly.
    /// </summary>
    public GridColumnBuilder(GridColumnConfig config)
    {
        _config = config;
    }

    // Temel özellikler
    public GridColumnBuilder Order(int order) { _config.Order = order; return this; }
    public GridColumnBuilder Caption(string caption) { _config.Caption = caption; return this; }
    public GridColumnBuilder FieldName(string fieldName) { _config.FieldName = fieldName; return this; }
    public GridColumnBuilder Editor(GridEditorType editorType) { _config.EditorType = editorType; return this; }
    public GridColumnBuilder Width(string width) { _config.Width = width; return this; }
    /// <summary>
    /// Appends a pixel unit, e.g. Width(120) stores "120px"; the string overload stores its text as
    /// given.
    /// </summary>
    public GridColumnBuilder Width(int widthPx) { _config.Width = $"{widthPx}px"; return this; }
    public GridColumnBuilder MinWidth(int minWidth) { _config.MinWidth = minWidth; return this; }
    public GridColumnBuilder MaxWidth(int maxWidth) { _config.MaxWidth = maxWidth; return this; }

    // Görünürlük ve Düzenleme
    public GridColumnBuilder Hidden() { _config.Visible = false; return this; }
    public GridColumnBuilder Visible(bool visible = true) { _config.Visible = visible; return this; }
    public GridColumnBuilder HideInColumnChooser() { _config.ShowInColumnChooser = false; return this; }
    public GridColumnBuilder DisplayOnly() { _config.DataRowEditorVisible = false; return this; }

    // Sıralama
    public GridColumnBuilder SortIndex(int index) { _config.SortIndex = index; return this; }
    public GridColumnBuilder SortOrder(GridColumnSortOrder order) { _config.SortOrder = order; return this; }
    
    public GridColumnBuilder SetCustomValueProvider(Func<object, object> provider)
    {
        _config.CustomValueProvider = provider;
        return this;
    }

    // Formatlar
    public GridColumnBuilder Format(string format) { _config.DisplayFormat = format; return this; }
    /// <summary>
    /// Builds a .NET standard numeric format string: NumberFormat() gives "N2" and NumberFormat(0)
    /// gives "N0".
    /// </summary>
    public GridColumnBuilder NumberFormat(int decimalPlaces = 2) { _config.DisplayFormat = $"N{decimalPlaces}"; return this; }

    // Hizalama
    public GridColumnBuilder AlignLeft() { _config.TextAlignment = GridColumnAlignment.Left; return this; }
    public GridColumnBuilder AlignCenter() { _config.TextAlignment = GridColumnAlignment.Center; return this; }
    public GridColumnBuilder AlignRight() { _config.TextAlignment = GridColumnAlignment.Right; return this; }

    // Değer Sınırları
    public GridColumnBuilder MaxLength(int maxChar) { _config.MaxCharacter = maxChar; return this; }
    public GridColumnBuilder MaxValue(int value) { _config.MaxValue = value; return this; }
    /// <summary>
    /// Replaces the config's default of 0; MaxValue has no default and stays null unless MaxValue
    /// is called.
    /// </summary>
    public GridColumnBuilder MinValue(int value) { _config.MinValue = value; return this; }

    // Editor Davranışları
    public GridColumnBuilder ReadOnly() { _config.EditorReadOnly = true; return this; }
    /// <summary>
    /// Stores the condition next to the ReadOnly flag; neither setter clears the other.
    /// </summary>
    public GridColumnBuilder ReadOnlyWhen(Func<object, bool> condition) { _config.EditorReadOnlyCondition = condition; return this; }
    public GridColumnBuilder OnChange(Action<object> action) { _config.OnValueChanged = action; return this; }
    public GridColumnBuilder MakeCheckable()
    {
        _config.IsCheckable = true;
        return this;
    }
    public GridColumnBuilder OnKeyDown(Action<object, KeyboardEventArgs> action) { _config.OnKeyDown = action; return this; }

    // PageSelectBox özellikleri
    public GridColumnBuilder WithModel<TModel>() where TModel : class
    {
        _config.SelectBoxModelType = typeof(TModel);
        return this;
    }

    public GridColumnBuilder WithPage<TPage>() where TPage : ComponentBase
    {
        _config.PageSelectBoxPageType = typeof(TPage);
        return this;
    }

    public GridColumnBuilder WithGridModel<TGridModel>() where TGridModel : class
    {
        _config.ModernPageSelectBoxGridModelType = typeof(TGridModel);
        return this;
    }

    /// <summary>
    /// Modern page select box için text field ayarlar (PageSelectBox variant'ı için)
    /// </summary>
    public GridColumnBuilder ModernPageSelectBoxTextField<TItem>(System.Linq.Expressions.Expression<Func<TItem, string>> expression)
    {
        _config.ModernPageSelectBoxTextExpression = expression;
        return this;
    }

    /// <summary>
    /// Modern page select box için DevExtreme data source ayarlar (PageSelectBoxWithGridModel variant'ı için)
    /// </summary>
    public GridColumnBuilder ModernPageSelectBoxDevExtremeDataSource(object dataSource)
    {
        _config.ModernPageSelectBoxDevExtremeDataSource = dataSource;
        return this;
    }

    /// <summary>
    /// Modern page select box için custom get fonksiyonu ayarlar (PageSelectBoxWithGridModel variant'ı için)
    /// </summary>
    public GridColumnBuilder ModernPageSelectBoxCustomGet(Func<int, object> function)
    {
        _config.ModernPageSelectBoxCustomGet = function;
        return this;
    }

    /// <summary>
    /// Modern page select box için grid kolonlarını ayarlar (PageSelectBoxWithGridModel variant'ı için)
    /// </summary>
    public GridColumnBuilder ModernPageSelectBoxGridColumns(List<GridColumnConfig> columns)
    {
        _config.ModernPageSelectBoxGridColumns = columns;
        return this;
    }

    // ComboBox özellikleri
    public GridColumnBuilder TextField(string fieldName)
    {
        _config.TextFieldName = fieldName;
        return this;
    }

    public GridColumnBuilder ValueField(string fieldName)
    {
        _config.ValueFieldName = fieldName;
        return this;
    }

    public GridColumnBuilder DataSource(Func<IEnumerable<object>> dataSource)
    {
        _config.ComboBoxDataSource = dataSource;
        return this;
    }

    public GridColumnBuilder DataSourceAsync(Func<(CancellationToken, object), Task<IEnumerable<object>>> dataSource)
    {
        _config.ComboBoxDataSourceAsync = dataSource;
        return this;
    }

    // SelectBox event'leri
    public GridColumnBuilder OnSelecting(Action<object, SelectBoxSelectingEventArgs<QUAVINEXModels.Interfaces.IBYMApiModel>> action)
    {
        _config.OnSelecting = action;
        return this;
    }

    public GridColumnBuilder OnSelected(Action<object, object> action)
    {
        _config.OnSelected = action;
        return this;
    }

    public GridColumnBuilder CustomTextGetAction(Func<string, object> action)
    {
        _config.CustomTextGetAction = action;
        return this;
    }

    public GridColumnBuilder MultiSelect()
    {
        _config.IsMultipleSelect = true;
        return this;
    }

    /// <summary>
    /// Also turns on IsMultipleSelect, so registering the handler alone is enough; MultiSelect sets
    /// the flag without a handler.
    /// </summary>
    public GridColumnBuilder OnMultipleSelected(Action<object, object> action)
    {
        _config.OnMultipleSelected = action;
        _config.IsMultipleSelect = true;
        return this;
    }

    /// <summary>
    /// Keeps the params array itself; a second call replaces the earlier pairs instead of adding to
    /// them, and a call with no arguments stores an empty array, not null.
    /// </summary>
    public GridColumnBuilder PageParams(params (string Key, object Value)[] parameters)
    {
        _config.PageParameters = parameters;
        return this;
    }

    // Genel
    public GridColumnBuilder Tooltip(string tooltip) { _config.Tooltip = tooltip; return this; }
    public GridColumnBuilder CssClass(string cssClass) { _config.CssClass = cssClass; return this; }
    public GridColumnBuilder CustomEditor(RenderFragment<object> template) 
    { 
        // Forces the editor type to Custom, overriding whatever AddColumn or Editor set before.
        _config.EditorType = GridEditorType.Custom;
        _config.CustomTemplate = template; 
        return this; 
    }
    public GridColumnBuilder CustomDisplay(RenderFragment<object> template) { _config.CustomDisplayTemplate = template; return this; }
    public GridColumnBuilder CustomHeader(RenderFragment<object> template) { _config.CustomHeaderTemplate = template; return this; }
    /// <summary>
    /// Writes by indexer, so a repeated key overwrites the earlier value instead of throwing as
    /// Dictionary.Add would.
    /// </summary>
    public GridColumnBuilder WithParam(string key, object value)
    {
        _config.ExtraParameters[key] = value;
        return this;
    }

    /// <summary>
    /// Returns the wrapped instance itself, so calling Build twice yields the same object and later
    /// fluent calls still change it.
    /// </summary>
    public GridColumnConfig Build()
    {
        return _config;
    }

    /// <summary>
    /// Lets a builder be passed where a GridColumnConfig is expected, with the same shared-instance
    /// behaviour as Build.
    /// </summary>
    public static implicit operator GridColumnConfig(GridColumnBuilder builder)
    {
        return builder.Build();
    }
}

/// <summary>
/// Collects column configs in insertion order and gives automatic order numbers to columns added
/// with order 0.
/// </summary>
public class GridColumnsBuilder
{
    private readonly List<GridColumnConfig> _columns = new List<GridColumnConfig>();
    /// <summary>
    /// Counts only automatically numbered columns; explicit orders do not advance it.
    /// </summary>
    private int _orderCounter = 0;

    // Ana grid column ekleme metodu
    public GridColumnBuilder AddColumn(GridEditorType editorType, int order, string caption, string fieldName)
    {
        // Order 0 means automatic: three AddColumn calls with orders 0, 5 and 0 get 1, 5 and 2,
        // because the explicit 5 does not move the counter. An explicit order can equal an
        // automatic one; Build then keeps their insertion order.
        var builder = new GridColumnBuilder()
            .Editor(editorType)
            .Order(order == 0 ? ++_orderCounter : order)
            .Caption(caption)
            .FieldName(fieldName);

        // The config is added before the builder is returned; because Build gives back the same
        // object, settings chained afterwards reach this list entry.
        _columns.Add(builder.Build());
        return builder;
    }

    // String ile editor tipi belirleme (backward compatibility)
    public GridColumnBuilder Grid_Kolon_Ekle(string editorType, int siraNo, string gorunecekAd, string modelAdi)
    {
        // Matching ignores case through ToUpperInvariant, and any unrecognised name falls back to
        // Text; editorType must not be null, since ToUpperInvariant is called on it directly.
        GridEditorType editorTypeEnum = editorType.ToUpperInvariant() switch
        {
            "TEXT" or "METIN" => GridEditorType.Text,
            "INT" or "INTEGER" or "TAMSAYI" => GridEditorType.Integer,
            "DECIMAL" or "ONDALIK" or "DOUBLE" => GridEditorType.Double,
            "COMBOBOX" or "DROPDOWN" => GridEditorType.ComboBox,
            "SAYFA" or "PAGESELECTBOX" => GridEditorType.PageSelectBox,
            "SECIM" or "SELECTBOX" => GridEditorType.SelectBox,
            "DATE" or "TARIH" => GridEditorType.Date,
            "TIME" or "SAAT" => GridEditorType.Time,
            "DATETIME" or "TARIHSAAT" => GridEditorType.DateTime,
            "ONAY" or "CHECKBOX" => GridEditorType.Checkbox,
            "SALT" or "READONLY" or "GORUNTULE" => GridEditorType.ReadOnly,
            "OZEL" or "CUSTOM" => GridEditorType.Custom,
            _ => GridEditorType.Text
        };

        // Goes through AddColumn, so siraNo 0 also takes the next automatic order number.
        return AddColumn(editorTypeEnum, siraNo, gorunecekAd, modelAdi);
    }

    // Özelleştirilmiş helper metodları
    public GridColumnBuilder AddCommandColumn(string caption, int order = 0)
    {
        // Uses an empty FieldName; order 0 draws from the same counter as the data columns.
        return AddColumn(GridEditorType.Command, order, caption, "");
    }

    public GridColumnBuilder AddTextColumn(string caption, string fieldName, int order = 0)
    {
        return AddColumn(GridEditorType.Text, order, caption, fieldName);
    }

    public GridColumnBuilder AddIntColumn(string caption, string fieldName, int order = 0)
    {
        return AddColumn(GridEditorType.Integer, order, caption, fieldName);
    }

    public GridColumnBuilder AddDoubleColumn(string caption, string fieldName, int order = 0)
    {
        // The format and alignment are applied to the config already in the list; a caller can
        // still override them with later chained calls, e.g. .NumberFormat(4).
        return AddColumn(GridEditorType.Double, order, caption, fieldName)
            .NumberFormat(2)
            .AlignRight();
    }

    public GridColumnBuilder AddReadOnlyColumn(string caption, string fieldName, int order = 0)
    {
        // Sets both the ReadOnly editor type and DataRowEditorVisible = false.
        return AddColumn(GridEditorType.ReadOnly, order, caption, fieldName)
            .DisplayOnly();
    }

    public GridColumnBuilder AddComboBoxColumn(string caption, string fieldName, int order = 0)
    {
        return AddColumn(GridEditorType.ComboBox, order, caption, fieldName);
    }

    // Normal PageSelectBox
    public GridColumnBuilder AddPageSelectBoxColumn<TModel, TPage>(string caption, string fieldName, int order = 0)
        where TModel : class
        where TPage : ComponentBase
    {
        // Stores the model and page types as Type values; the generic constraints here only
        // require a class and a ComponentBase.
        return AddColumn(GridEditorType.PageSelectBox, order, caption, fieldName)
            .WithModel<TModel>()
            .WithPage<TPage>();
    }

    // PageSelectBoxWithGridModel
    public GridColumnBuilder AddPageSelectBoxColumn<TModel, TGridDataModel, TPage>(string caption, string fieldName, int order = 0)
        where TModel : class
        where TGridDataModel : class
        where TPage : ComponentBase
    {
        // Same as the two-type overload, plus the grid row type stored in
        // ModernPageSelectBoxGridModelType.
        return AddColumn(GridEditorType.PageSelectBox, order, caption, fieldName)
            .WithModel<TModel>()
            .WithPage<TPage>()
            .WithGridModel<TGridDataModel>();
    }

    public GridColumnBuilder AddDateColumn(string caption, string fieldName, int order = 0)
    {
        // The pattern is day.month.four-digit year; a later Format call can replace it.
        return AddColumn(GridEditorType.Date, order, caption, fieldName)
            .Format("dd.MM.yyyy");
    }

    public GridColumnBuilder AddTimeColumn(string caption, string fieldName, int order = 0)
    {
        return AddColumn(GridEditorType.Time, order, caption, fieldName)
            .Format("HH:mm");
    }

    public GridColumnBuilder AddCheckboxColumn(string caption, string fieldName, int order = 0)
    {
        return AddColumn(GridEditorType.Checkbox, order, caption, fieldName)
            .AlignCenter();
    }

    /// <summary>
    /// Built directly instead of through AddColumn, so Caption keeps its empty default; it still
    /// takes the next automatic order number when order is 0.
    /// </summary>
    public GridColumnBuilder AddOpenDocumentCommandColumn(int order = 0)
    {
        var builder = new GridColumnBuilder()
            .Editor(GridEditorType.Command)
            .Order(order == 0 ? ++_orderCounter : order)
            .FieldName("OpenDocument");

        _columns.Add(builder.Build());
        return builder;
    }

    // Mevcut builder'ı ekle
    public GridColumnsBuilder Add(GridColumnBuilder builder)
    {
        // Adds whatever config the builder wraps; passing a builder already returned by AddColumn
        // puts the same instance in the list twice.
        _columns.Add(builder.Build());
        return this;
    }

    // Doğrudan config ekle
    public GridColumnsBuilder Add(GridColumnConfig config)
    {
        // Adds the config as is; its Order is not checked and the automatic counter is not used,
        // so a config left at Order 0 sorts before the numbered columns.
        _columns.Add(config);
        return this;
    }

    // Birden fazla kolon ekle
    public GridColumnsBuilder AddRange(params GridColumnBuilder[] builders)
    {
        // Each builder's config is appended in argument order, with no automatic numbering.
        foreach (var builder in builders)
        {
            _columns.Add(builder.Build());
        }
        return this;
    }

    /// <summary>
    /// Changes the stored configs in place before sorting, which affects any other holder of those
    /// instances; a second call skips columns whose template was already created.
    /// </summary>
    public List<GridColumnConfig> Build()
    {
        // Custom Value Provider varsa template oluştur ki içeriği görünsün
        foreach (var column in _columns)
        {
            // A column that already has its own display template keeps it and its FieldName; the
            // provider is then left unused here.
            if (column.CustomValueProvider != null && column.CustomDisplayTemplate == null)
            {
                // Copied to a local so the template keeps the provider that was set when Build
                // ran, even if the property changes later.
                var provider = column.CustomValueProvider;
                column.CustomDisplayTemplate = context => builder =>
                {
                    // Context null gelebilir, DataItem'dan alalım
                    object dataItem = null;
                    
                    // When rendered as a DevExpress grid cell, the provider receives the row's
                    // data item; any other context object is passed through unchanged.
                    if (context is DevExpress.Blazor.GridDataColumnCellDisplayTemplateContext gridContext)
                    {
                        dataItem = gridContext.DataItem;
                    }
                    else
                    {
                        dataItem = context; // Fallback
                    }

                    // Falls back to the raw context if DataItem was null, so the provider must
                    // handle both kinds of argument.
                    var value = provider(dataItem ?? context);
                    // A null result is written as an empty string, so the cell shows no text.
                    builder.AddContent(0, value?.ToString() ?? "");
                };
                
                // Veri bağlanmasını engellemek için FieldName'i temizle
                column.FieldName = string.Empty;
            }
        }
        // OrderBy is a stable sort, so columns with equal Order keep their insertion order; the
        // returned list is new but holds the same config objects.
        return _columns.OrderBy(x => x.Order).ToList();
    }

    /// <summary>
    /// Counts every added config, including one added more than once.
    /// </summary>
    public int Count => _columns.Count;
}
