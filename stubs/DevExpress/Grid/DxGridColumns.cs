// Stands in for DevExpress Blazor: grid columns. They render nothing themselves; they register with the DxGrid that cascades to them.
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor;

public abstract class DxGridColumn : ComponentBase, IGridColumn, IDisposable
{
    [CascadingParameter] internal DxGrid Grid { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public bool ShowInColumnChooser { get; set; } = true;
    [Parameter] public bool Visible { get; set; } = true;
    string _state;

    protected override void OnInitialized() => Grid?.AddColumn(this);
    protected override void OnParametersSet()
    {
        // The grid draws before its columns get new parameters: redraw it once when what it shows changed.
        var state = State();
        if (_state != null && state != _state) Grid?.Refresh();
        _state = state;
    }
    internal virtual string State() => $"{Width}|{Visible}";
    public void Dispose() => Grid?.RemoveColumn(this);
}

public class DxGridDataColumn : DxGridColumn, IGridDataColumn
{
    [Parameter] public string FieldName { get; set; }
    [Parameter] public string Caption { get; set; }
    [Parameter] public int MinWidth { get; set; }
    [Parameter] public string DisplayFormat { get; set; }
    [Parameter] public GridTextAlignment TextAlignment { get; set; }
    [Parameter] public bool DataRowEditorVisible { get; set; } = true;
    [Parameter] public GridColumnSortOrder SortOrder { get; set; }
    [Parameter] public int SortIndex { get; set; } = -1;
    [Parameter] public RenderFragment<GridDataColumnCellDisplayTemplateContext> CellDisplayTemplate { get; set; }
    [Parameter] public RenderFragment<GridDataColumnCellEditTemplateContext> CellEditTemplate { get; set; }
    [Parameter] public RenderFragment<GridDataColumnFilterRowCellTemplateContext> FilterRowCellTemplate { get; set; }
    internal GridColumnSortOrder CurrentSort; internal int CurrentSortIndex;

    protected override void OnInitialized() { CurrentSort = SortOrder; CurrentSortIndex = SortIndex; base.OnInitialized(); }
    internal override string State() => $"{base.State()}|{FieldName}|{Caption}|{DisplayFormat}|{TextAlignment}|{MinWidth}";
}

/// <summary>
/// Takes only the four templates; DevExpress's command column also accepts flags such as
/// NewButtonVisible, EditButtonVisible and DeleteButtonVisible, which this stub does not declare.
/// </summary>
public class DxGridCommandColumn : DxGridColumn, IGridCommandColumn
{
    [Parameter] public RenderFragment<GridCommandColumnHeaderTemplateContext> HeaderTemplate { get; set; }
    [Parameter] public RenderFragment<GridCommandColumnCellDisplayTemplateContext> CellDisplayTemplate { get; set; }
    [Parameter] public RenderFragment<GridCommandColumnCellEditTemplateContext> CellEditTemplate { get; set; }
    [Parameter] public RenderFragment<GridCommandColumnFilterRowCellTemplateContext> FilterRowCellTemplate { get; set; }
}

/// <summary>
/// Declares nothing of its own; DevExpress's selection column also accepts AllowSelectAll, which is
/// missing here.
/// </summary>
public class DxGridSelectionColumn : DxGridColumn { }
