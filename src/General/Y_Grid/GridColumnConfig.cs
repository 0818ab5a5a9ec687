/*
 * Holds the settings for one grid column as a mutable property bag with no logic of its own.
 * GridColumnBuilder fills an instance through fluent calls, and GridColumnsBuilder collects
 * instances into a list, sorts them by Order and turns a CustomValueProvider into a display
 * template. The select-box members keep types, expressions, data sources and callbacks as loosely
 * typed values, so nothing here checks that they fit the chosen EditorType.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Client.Components.Grid;
using Client.Components.Models;
using QUAVINEXModels.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Client.Components.General.Y_Grid;

public class GridColumnConfig
{
    public int Order { get; set; }
    public string Caption { get; set; } = string.Empty;
    public string FieldName { get; set; } = string.Empty;
    public GridEditorType EditorType { get; set; } = GridEditorType.Text;
    public string Width { get; set; } = "auto";
    public GridColumnSortOrder SortOrder { get; set; }
    /// <summary>
    /// Defaults to -1 rather than 0, unlike the other integer settings in this class.
    /// </summary>
    public int SortIndex { get; set; } = -1;

    /// <summary>
    /// When this is set and CustomDisplayTemplate is still null, GridColumnsBuilder.Build wraps it
    /// in a display template and clears FieldName.
    /// </summary>
    public Func<object, object>? CustomValueProvider { get; set; }
    public int MaxWidth { get; set; } = 0;
    public string? DisplayFormat { get; set; }
    public GridColumnAlignment TextAlignment { get; set; }
    public int MaxCharacter { get; set; }
    /// <summary>
    /// Null by default, while MinValue below defaults to 0, so MinValue carries 0 unless the
    /// builder sets it.
    /// </summary>
    public int? MaxValue { get; set; }
    public bool EditorReadOnly { get; set; } = false;
    public Func<object, bool>? EditorReadOnlyCondition { get; set; }
    public Action<object>? OnValueChanged { get; set; }
    public Action<object, KeyboardEventArgs>? OnKeyDown { get; set; }

    // Editor'e özel property'ler - modernize edilmiş
    public Type? SelectBoxModelType { get; set; }
    public Type? PageSelectBoxPageType { get; set; }
    public Type? ModernPageSelectBoxGridModelType { get; set; }
    /// <summary>
    /// Filled by ModernPageSelectBoxTextField from a typed Expression&lt;Func&lt;TItem,
    /// string&gt;&gt; and kept here as its base LambdaExpression type.
    /// </summary>
    public System.Linq.Expressions.LambdaExpression? ModernPageSelectBoxTextExpression { get; set; }
    public object? ModernPageSelectBoxDevExtremeDataSource { get; set; }
    public Func<int, object?>? ModernPageSelectBoxCustomGet { get; set; }
    /// <summary>
    /// Nested column configs, built the same way as top-level columns.
    /// </summary>
    public List<GridColumnConfig>? ModernPageSelectBoxGridColumns { get; set; }
    public string? TextFieldName { get; set; }
    public string? ValueFieldName { get; set; }
    public Func<IEnumerable<object>>? ComboBoxDataSource { get; set; }
    public Func<(CancellationToken, object), Task<IEnumerable<object>>>? ComboBoxDataSourceAsync { get; set; }

    // SelectBox event'leri
    public Action<object, SelectBoxSelectingEventArgs<IBYMApiModel>>? OnSelecting { get; set; }
    public Action<object, object>? OnSelected { get; set; }
    public Func<string, object?>? CustomTextGetAction { get; set; }
    public bool IsMultipleSelect { get; set; } = false;
    public Action<object, object>? OnMultipleSelected { get; set; }
    public bool IsCheckable { get; set; } = false;
    public int MinWidth { get; set; } = 90;

    public string? Tooltip { get; set; }
    public string? CssClass { get; set; }
    public RenderFragment<object>? CustomTemplate { get; set; }
    public RenderFragment<object>? CustomDisplayTemplate { get; set; }
    public RenderFragment<object>? CustomHeaderTemplate { get; set; }
    public bool Visible { get; set; } = true;
    public bool ShowInColumnChooser { get; set; } = true;
    public bool DataRowEditorVisible { get; set; } = true;
    public int? MinValue { get; set; } = 0;
    /// <summary>
    /// Starts as an empty dictionary so WithParam can assign by key without a null check; a
    /// repeated key replaces the earlier value.
    /// </summary>
    public Dictionary<string, object> ExtraParameters { get; set; } = new Dictionary<string, object>();
    public (string Key, object Value)[]? PageParameters { get; set; } = null;
}
