/*
 * Wraps a GridView component as a generic, configuration-driven editable grid over a list of TItem
 * rows. BuildRenderTree turns Config and the Columns list into GridView parameters, an optional
 * selection column, a command column and one data column per entry; each editable cell is drawn by
 * RenderEditor, which reads and writes row properties by name through reflection. Saves go through
 * OnEditModelSaving, which validates rows with IsRowValid before adding or replacing them in
 * DataSource. The captured GridRef is set only after the first render, so every public wrapper
 * checks it for null. AddNewRow, OnDeleteRow and selection changes keep DataSource, GridRef and
 * the bound selection parameters in step.
 */
using Client.Components.General;
using Client.Components.General.Y_Grid;
using Client.Components.InputGroups;
using Client.Components.Models;
using Client.Services;
using Client.Components.Resources;
using Client.Components.Utilities;
using QUAVINEXModels.Interfaces;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Client.Components.Grid
{
    /// <summary>
    /// TItem must be a class with a parameterless constructor; property access elsewhere uses
    /// typeof(TItem), so column FieldName values are matched against TItem's own public properties.
    /// </summary>
    public class YGrid<TItem> : ComponentBase where TItem : class, new()
    {
        private string _lastPressedKey;

        // Edit işlemi sırasında event tekrarlanmasını önlemek için flag
        private bool _isProcessingEdit = false;

        // Sütun başına, düzenlenen satırın zaman uyumsuz combo box verisi
        private readonly Dictionary<GridColumnConfig, (object Model, Task<IEnumerable<object>> Data)> _comboBoxLoads = new();


        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Every sequence number below is a fixed literal, so each parameter keeps the same
            // slot from one render to the next.
            __builder.OpenComponent<GridView>(0);
            __builder.AddMultipleAttributes(1, 
                AdditionalAttributes);
            __builder.AddComponentParameter(2, "ID", 
                Config.Id);
            __builder.AddComponentParameter(3, "style", 
                "height: " + Config.Height);
            // When LoadData is false the grid gets null data. Otherwise DevExtremeDataSource wins
            // whenever it is set, and the in-memory DataSource list is used only when it is null.
            __builder.AddComponentParameter(4, "Data", LoadData ? this.DevExtremeDataSource == null ? (object)this.DataSource : this.DevExtremeDataSource : null);
            __builder.AddComponentParameter(5, "EditMode", this.GetEditMode());
            __builder.AddComponentParameter(6, "EditOnKeyPress", this.Config.EditOnKeyPress);
            __builder.AddComponentParameter(7, "AutoCollapseDetailRow", this.Config.AutoCollapseDetailRow);
            __builder.AddComponentParameter(8, "EnterKeyDirection", this.GetEnterKeyDirection());
            __builder.AddComponentParameter(9, "TextWrapEnabled", this.Config.TextWrapEnabled);
            __builder.AddComponentParameter(10, "PagerVisible", this.Config.EnablePaging);
            __builder.AddComponentParameter(11, "Pager", this.Config.EnablePaging);
            __builder.AddComponentParameter(12, "AllowSort", this.Config.EnableSorting);
            __builder.AddComponentParameter(13, "PageSizeSelectorVisible", this.Config.AllowChangePageSize);
            __builder.AddComponentParameter(14, "PagerSize", this.Config.PageSize);
            __builder.AddComponentParameter(15, "VirtualScrollingEnabled", this.Config.EnableVirtualScrolling);
            __builder.AddComponentParameter(16, "AllowSelectRowByClick", this.Config.AllowSelectRowByClick);
            __builder.AddComponentParameter(17, "ShowFilterRow", this.Config.ShowFilterRow);
            __builder.AddComponentParameter(18, "ValidationEnabled", this.Config.ValidationEnabled);
            __builder.AddComponentParameter(19, "ColumnResizeMode", this.GetColumnResizeMode());
            __builder.AddComponentParameter(20, "CustomizeElement", this.CustomizeElement);
            __builder.AddComponentParameter(21, "SelectionMode", this.GetSelectionMode());
            // When IsReadOnly is set, the callback is created with no handler, so saves never
            // reach OnEditModelSaving and DataSource is left alone.
            __builder.AddComponentParameter(22, "EditModelSaving", EventCallback.Factory.Create<GridEditModelSavingEventArgs>(this, this.IsReadOnly ? null : new Func<GridEditModelSavingEventArgs, Task>(this.OnEditModelSaving)));
            __builder.AddComponentParameter(23, "DetailRowDisplayMode", this.GetDetailRowDisplayMode());
            // SelectedDataItems goes in, and changes come back through
            // OnInternalSelectedDataItemsChanged, which also keeps the single SelectedDataItem in
            // step.
            __builder.AddComponentParameter(24, "SelectedDataItems", this.SelectedDataItems);
            __builder.AddComponentParameter(25, "SelectedDataItemsChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, this.OnInternalSelectedDataItemsChanged));
            __builder.AddComponentParameter(26, "CustomizeEditModel", EventCallback.Factory.Create<GridCustomizeEditModelEventArgs>(this, this.OnCustomizeEditModel));
            __builder.AddComponentParameter(27, "RowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, this.RowClick));
            __builder.AddComponentParameter(28, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, this.RowDoubleClick));
            __builder.AddComponentParameter(29, "OnRowContextMenu", EventCallback.Factory.Create<RowContextMenuArgs>(this, this.OnRowContextMenu));
            __builder.AddComponentParameter(30, "DetailRowTemplate", this.DetailRowTemplate);
            __builder.AddComponentParameter(31, "FooterDisplayMode", this.GetFooterDisplayMode());
            // Any EditNewRowPosition other than its enum default places the new-row editor at the
            // bottom; the default value maps to Top.
            __builder.AddComponentParameter(32, "EditNewRowPosition", this.Config.EditNewRowPosition == default ? DevExpress.Blazor.GridEditNewRowPosition.Top : DevExpress.Blazor.GridEditNewRowPosition.Bottom);
            // Key presses on the grid go to OnKeyDown, which handles the Insert shortcut and then
            // forwards the event to Config.OnKeyDown.
            __builder.AddComponentParameter(33, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, this.OnKeyDown));
            __builder.AddAttribute(34, "Columns", (RenderFragment)(__builder2 => {
            // The selection column is narrow, always first, and kept out of the column chooser.
            if (this.Config.ShowSelectionColumn)
            {
                __builder2.OpenComponent<DxGridSelectionColumn>(35);
                __builder2.AddComponentParameter(36, "Width", 
                    "20px");
                __builder2.AddComponentParameter(37, "ShowInColumnChooser", 
                    false);
                __builder2.CloseComponent();
            }
            // The command column has two shapes. If any command-type column is named
            // "OpenDocument", a 20px column shows GridCommandColumnTemplate with empty header and
            // filter cells. Otherwise a 65px add/delete column is drawn.
            if (this.Config.ShowCommandColumn)
            {
                // Only the command-type entry in Columns decides which shape is used; such entries
                // are never rendered as data columns.
                if (this.Columns.Any(l => l.EditorType == GridEditorType.Command && l.FieldName == "OpenDocument"))
                {
                    __builder2.OpenComponent<DxGridCommandColumn>(38);
                    __builder2.AddComponentParameter(39, "Width", 
                        "20px");
                    __builder2.AddComponentParameter(40, "ShowInColumnChooser", 
                        false);
                    __builder2.AddAttribute(41, "FilterRowCellTemplate", (RenderFragment<GridCommandColumnFilterRowCellTemplateContext>)(context => 
                        (RenderFragment)(__builder3 => { })));
                    __builder2.AddAttribute(42, "HeaderTemplate", (RenderFragment<GridCommandColumnHeaderTemplateContext>)(context => 
                        (RenderFragment)(__builder3 => { })));
                    __builder2.AddAttribute(43, "CellDisplayTemplate", (RenderFragment<GridCommandColumnCellDisplayTemplateContext>)(context => (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<GridCommandColumnTemplate>(44);
                        __builder3.AddComponentParameter(45, "Context", 
                            context);
                        __builder3.AddComponentParameter(46, "Grid", 
                            GridRef);
                        __builder3.CloseComponent();
                    })));
                    __builder2.CloseComponent();
                }
                else
                {
                    __builder2.OpenComponent<DxGridCommandColumn>(47);
                    __builder2.AddComponentParameter(48, "Width", 
                        "65px");
                    __builder2.AddAttribute(49, "HeaderTemplate", (RenderFragment<GridCommandColumnHeaderTemplateContext>)(context => (RenderFragment)(__builder3 =>
                    {
                        // The first command-type column may replace the header with
                        // CustomHeaderTemplate; without one the header is a plus icon that calls
                        // AddNewRow.
                        if (this.Columns.FirstOrDefault(l => l.EditorType == GridEditorType.Command)?.CustomHeaderTemplate != null)
                        {
                            __builder3.AddContent(50, 
                                this.Columns.First(l => l.EditorType == GridEditorType.Command).CustomHeaderTemplate(context));
                        }
                        else
                        {
                            __builder3.OpenElement(51, "a");
                            __builder3.AddAttribute(52, "style", 
                                "text-decoration: none;");
                            // In read-only mode the icons stay visible but lose the pointer cursor
                            // and turn muted. AddNewRow and OnDeleteRow check IsReadOnly
                            // themselves, so clicks do nothing.
                            __builder3.AddAttribute(53, "class", 
                                this.IsReadOnly ? "" : "cursor-pointer");
                            __builder3.AddAttribute<MouseEventArgs>(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.AddNewRow));
                            __builder3.OpenElement(55, "i");
                            __builder3.AddAttribute(56, "class", 
                                "fas fa-plus user-select-none fs-2 " + (this.IsReadOnly ? "text-muted" : "text-primary"));
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }
                    })));
                    __builder2.AddAttribute(57, "CellDisplayTemplate", (RenderFragment<GridCommandColumnCellDisplayTemplateContext>)(context => (RenderFragment)(__builder3 =>
                    {
                        if (this.Columns.FirstOrDefault(l => l.EditorType == GridEditorType.Command)?.CustomDisplayTemplate != null)
                        {
                            __builder3.AddContent(58, 
                                this.Columns.First(l => l.EditorType == GridEditorType.Command).CustomDisplayTemplate(context));
                        }
                        else
                        {
                            __builder3.OpenElement(59, "a");
                            __builder3.AddAttribute(60, "style", 
                                "text-decoration: none;");
                            __builder3.AddAttribute(61, "class", 
                                this.IsReadOnly ? "" : "cursor-pointer");
                            // The delete icon passes the row's visible index, which OnDeleteRow
                            // resolves through GridRef, so sorting or filtering does not make it
                            // remove the wrong item.
                            __builder3.AddAttribute<MouseEventArgs>(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.OnDeleteRow(context.VisibleIndex)));
                            __builder3.OpenElement(63, "i");
                            __builder3.AddAttribute(64, "class", 
                                "text-primary fas fa-trash-alt user-select-none fs-2 " + (this.IsReadOnly ? "text-muted" : "text-primary"));
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }
                    })));
                    // While a row is being edited, the command cell shows a trash icon that
                    // cancels the edit rather than deleting, unless a CustomTemplate is supplied.
                    __builder2.AddAttribute(65, "CellEditTemplate", (RenderFragment<GridCommandColumnCellEditTemplateContext>)(context => (RenderFragment)(__builder3 =>
                    {
                        if (this.Columns.FirstOrDefault(l => l.EditorType == GridEditorType.Command)?.CustomTemplate != null)
                        {
                            __builder3.AddContent(66, 
                                this.Columns.First(l => l.EditorType == GridEditorType.Command).CustomTemplate(context));
                        }
                        else
                        {
                            __builder3.OpenElement(67, "a");
                            __builder3.AddAttribute(68, "style", 
                                "text-decoration: none;");
                            __builder3.AddAttribute(69, "class", 
                                this.IsReadOnly ? "" : "cursor-pointer");
                            __builder3.AddAttribute<MouseEventArgs>(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await this.CancelEditAsync()));
                            __builder3.OpenElement(71, "i");
                            __builder3.AddAttribute(72, "class", 
                                "fas fa-trash-alt user-select-none fs-2 " + (this.IsReadOnly ? "text-muted" : "text-primary"));
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }
                    })));
                    __builder2.CloseComponent();
                }
            }
            // Data columns are every non-command entry, ordered by Order. For example, entries
            // with Order 2, 0 and 1 render in the order 0, 1, 2.
            foreach (GridColumnConfig column in this.Columns.Where(l => l.EditorType != GridEditorType.Command).OrderBy(c => c.Order))
            {
                    __builder2.OpenComponent<DxGridDataColumn>(73);
                    __builder2.AddComponentParameter(74, "Caption", 
                        column.Caption);
                    __builder2.AddComponentParameter(75, "FieldName", 
                        column.FieldName);
                    __builder2.AddComponentParameter(76, "Width", 
                        column.Width);
                    __builder2.AddComponentParameter(77, "MinWidth", 
                        column.MinWidth);
                    __builder2.AddComponentParameter(78, "Visible", 
                        column.Visible);
                    __builder2.AddComponentParameter(79, "ShowInColumnChooser", 
                        true);
                    // DisplayFormat and TextAlignment fall back to values worked out from the
                    // property type when the column leaves them empty or on Auto.
                    __builder2.AddComponentParameter(80, "DisplayFormat", 
                        this.GetColumnDisplayFormat(column.FieldName, column.DisplayFormat));
                    __builder2.AddComponentParameter(81, "TextAlignment", 
                        this.GetColumnAlignment(column.FieldName, column.TextAlignment));
                    // A column's editor is hidden in every row when the whole grid is read-only,
                    // whatever its own DataRowEditorVisible says.
                    __builder2.AddComponentParameter(82, "DataRowEditorVisible", 
                        !this.IsReadOnly && column.DataRowEditorVisible);
                    __builder2.AddComponentParameter(83, "SortOrder", 
                        this.GetColumnSortOrder(column.SortOrder));
                    __builder2.AddComponentParameter(84, "SortIndex", 
                        column.SortIndex);
                    __builder2.AddAttribute(85, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(displayContext => (RenderFragment)(__builder3 =>
                    {
                        string justifyClass;
                        // The column's final alignment is turned into a flex justify class for the
                        // display span. Left and Auto both get no class, so the text starts at the
                        // left edge.
                        switch (displayContext.DataColumn.TextAlignment)
                        {
                            case GridTextAlignment.Center:
                                justifyClass = "justify-content-center";
                                break;
                            case GridTextAlignment.Right:
                                justifyClass = "justify-content-end";
                                break;
                            default:
                                justifyClass = "";
                                break;
                        }
                        string contentClass = "align-items-center d-flex h-100 w-100 " + justifyClass;
                        // A column-level CustomDisplayTemplate replaces the built-in display
                        // completely, including the checkbox case.
                        if (column.CustomDisplayTemplate != null)
                        {
                            __builder3.AddContent(86, 
                                column.CustomDisplayTemplate(displayContext));
                        }
                        else
                        {
                            // Checkbox columns are editable outside edit mode. Ticking writes
                            // straight to the data item, not to an edit model, and calls
                            // OnValueChanged. No save event follows. IsCheckable controls whether
                            // the box is enabled.
                            if (column.EditorType == GridEditorType.Checkbox)
                            {
                                // If the row is not a TItem, nothing is drawn in the cell.
                                if (displayContext.DataItem is TItem dataItem)
                                {
                                    __builder3.OpenComponent<DxCheckBox<bool>>(87);
                                    // Checked is read as bool, so a null bool? property shows as
                                    // unchecked.
                                    __builder3.AddAttribute(88, "Checked", this.GetPropertyValue<bool>(dataItem, column.FieldName));
                                    __builder3.AddAttribute(89, "CheckedChanged", EventCallback.Factory.Create<bool>(this, val =>
                                    {
                                        this.SetPropertyValue<bool>(dataItem, column.FieldName, val);
                                        column.OnValueChanged?.Invoke(dataItem);
                                    }));
                                    __builder3.AddAttribute(91, "Enabled", column.IsCheckable);
                                    __builder3.AddAttribute(92, "AllowIndeterminateStateByClick", true);
                                    __builder3.AddAttribute(93, "Alignment", CheckBoxContentAlignment.Center);
                                    __builder3.CloseComponent();
                                }
                            }
                            else
                            {
                                __builder3.OpenElement(94, "span");
                                __builder3.AddAttribute(95, "class", 
                                    "d-block fs-6 h-100 ps-1 w-100");
                                __builder3.OpenElement(96, "span");
                                __builder3.AddAttribute(97, "class", 
                                    contentClass);
                                // HighlightedDisplayText already has the column's DisplayFormat
                                // applied by the grid, so a numeric field shown with the automatic
                                // "N2" format arrives here formatted.
                                __builder3.AddContent(98, displayContext.HighlightedDisplayText);
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                        }
                    })));
                    __builder2.AddAttribute(99, "CellEditTemplate", (RenderFragment<GridDataColumnCellEditTemplateContext>)(cellContext => (RenderFragment)(__builder3 =>
                    {
                        // The edit cell stays empty when the edit model is not a TItem, when the
                        // column is EditorReadOnly, or when its row editor is hidden.
                        if (!(cellContext.EditModel is TItem model) || column.EditorReadOnly || !column.DataRowEditorVisible)
                            return;
                        if (column.CustomTemplate != null)
                        {
                            __builder3.AddContent(100, 
                                column.CustomTemplate(model));
                        }
                        else
                        {
                            // The visible index is passed on so a PageSelectBox editor can be
                            // keyed per row.
                            __builder3.AddContent(101, 
                                this.RenderEditor(column, model, cellContext.VisibleIndex));
                        }
                    })));
                    __builder2.CloseComponent();
            }
        })
        );
        // GridRef is assigned only after this render has run, so it is null during the first
        // render and inside OnInitialized-style code.
        __builder.AddComponentReferenceCapture(103, 
            __value => this.GridRef = (GridView)__value);
        __builder.CloseComponent();
    }

      [Parameter]
  public DevExpress.Blazor.GridDevExtremeDataSource<TItem> DevExtremeDataSource { get; set; }

  [Parameter]
  public bool IsReadOnly { get; set; }

  [Parameter(CaptureUnmatchedValues = true)]
  public Dictionary<string, object> AdditionalAttributes { get; set; }

  [Parameter]
  public string RequiredFieldName { get; set; }
  [Parameter]
  public Func<TItem, bool> IsValidRow { get; set; }
  [Parameter]
  public EventCallback<DevExpress.Blazor.GridEditModelSavingEventArgs> EditModelSaving { get; set; }
  [Parameter]
  public EventCallback<DevExpress.Blazor.GridCustomizeEditModelEventArgs> CustomizeEditModel { get; set; }
  [Parameter]
  public EventCallback<DevExpress.Blazor.GridRowClickEventArgs> RowClick { get; set; }
  [Parameter]
  public EventCallback<DevExpress.Blazor.GridRowClickEventArgs> RowDoubleClick { get; set; }
  [Parameter]
  public EventCallback<GridRowDeleteEventArgs> RowDelete { get; set; }
  [Parameter]
  public EventCallback<RowContextMenuArgs> OnRowContextMenu { get; set; }
  [Parameter]
  public Action<DevExpress.Blazor.GridCustomizeElementEventArgs> CustomizeElement { get; set; }
  [Parameter]
  public RenderFragment<DevExpress.Blazor.GridDetailRowTemplateContext> DetailRowTemplate { get; set; }
  public GridView GridRef { get; private set; }
  [Parameter]
  public IReadOnlyList<object> SelectedDataItems { get; set; }
  [Parameter]
  public EventCallback<IReadOnlyList<object>> SelectedDataItemsChanged { get; set; }
  [Parameter]
  public object SelectedDataItem { get; set; }
  [Parameter]
  public EventCallback<object> SelectedDataItemChanged { get; set; }

  // ---------------- ENUM DÖNÜŞÜMLERİ ----------------

  private DevExpress.Blazor.GridEditMode GetEditMode()
  {
    // Unknown or unset edit modes fall back to EditCell.
    DevExpress.Blazor.GridEditMode gridEditMode;
    switch (this.Config.EditMode)
    {
      case Client.Components.General.Y_Grid.GridEditMode.EditCell:
        gridEditMode = DevExpress.Blazor.GridEditMode.EditCell;
        break;
      case Client.Components.General.Y_Grid.GridEditMode.EditRow:
        gridEditMode = DevExpress.Blazor.GridEditMode.EditRow;
        break;
      case Client.Components.General.Y_Grid.GridEditMode.EditForm:
        gridEditMode = DevExpress.Blazor.GridEditMode.EditForm;
        break;
      case Client.Components.General.Y_Grid.GridEditMode.PopupEditForm:
        gridEditMode = DevExpress.Blazor.GridEditMode.PopupEditForm;
        break;
      default:
        gridEditMode = DevExpress.Blazor.GridEditMode.EditCell;
        break;
    }
    return gridEditMode;
  }

  private DevExpress.Blazor.GridSelectionMode GetSelectionMode()
  {
    // Any selection mode other than Multiple ends up as Single.
    return this.Config.SelectionMode switch
    {
      Client.Components.General.Y_Grid.GridSelectionMode.Single => DevExpress.Blazor.GridSelectionMode.Single,
      Client.Components.General.Y_Grid.GridSelectionMode.Multiple => DevExpress.Blazor.GridSelectionMode.Multiple,
      _ => DevExpress.Blazor.GridSelectionMode.Single
    };
  }

  /// <summary>
  /// Resizing is off unless NextColumn or ColumnsContainer is chosen.
  /// </summary>
  private DevExpress.Blazor.GridColumnResizeMode GetColumnResizeMode() => this.Config.ColumnResizeMode switch
  {
    Client.Components.General.Y_Grid.ColumnResizeMode.NextColumn => DevExpress.Blazor.GridColumnResizeMode.NextColumn,
    Client.Components.General.Y_Grid.ColumnResizeMode.ColumnsContainer => DevExpress.Blazor.GridColumnResizeMode.ColumnsContainer,
    _ => DevExpress.Blazor.GridColumnResizeMode.Disabled
  };

  private DevExpress.Blazor.GridDetailRowDisplayMode GetDetailRowDisplayMode()
  {
    // Unrecognised detail-row modes hide detail rows.
    return this.Config.DetailRowDisplayMode switch
    {
      Client.Components.General.Y_Grid.GridDetailRowDisplayMode.Auto => DevExpress.Blazor.GridDetailRowDisplayMode.Auto,
      Client.Components.General.Y_Grid.GridDetailRowDisplayMode.Always => DevExpress.Blazor.GridDetailRowDisplayMode.Always,
      Client.Components.General.Y_Grid.GridDetailRowDisplayMode.Never => DevExpress.Blazor.GridDetailRowDisplayMode.Never,
      _ => DevExpress.Blazor.GridDetailRowDisplayMode.Never
    };
  }

  /// <summary>
  /// Unrecognised Enter-key directions move along the row.
  /// </summary>
  private DevExpress.Blazor.GridEnterKeyDirection GetEnterKeyDirection() => this.Config.EnterKeyDirection switch
  {
    Client.Components.General.Y_Grid.GridEnterKeyDirection.Row => DevExpress.Blazor.GridEnterKeyDirection.Row,
    Client.Components.General.Y_Grid.GridEnterKeyDirection.Column => DevExpress.Blazor.GridEnterKeyDirection.Column,
    _ => DevExpress.Blazor.GridEnterKeyDirection.Row
  };

  private DevExpress.Blazor.GridFooterDisplayMode GetFooterDisplayMode()
  {
    // Unrecognised footer modes always show the footer, unlike the detail-row mapping, which
    // defaults to Never.
    return this.Config.FooterDisplayMode switch
    {
      Client.Components.General.Y_Grid.FooterDisplayMode.Auto => DevExpress.Blazor.GridFooterDisplayMode.Auto,
      Client.Components.General.Y_Grid.FooterDisplayMode.Always => DevExpress.Blazor.GridFooterDisplayMode.Always,
      Client.Components.General.Y_Grid.FooterDisplayMode.Never => DevExpress.Blazor.GridFooterDisplayMode.Never,
      _ => DevExpress.Blazor.GridFooterDisplayMode.Always
    };
  }

  /// <summary>
  /// Only Auto looks at the property type; the other values map one to one, and anything else lets
  /// the grid decide.
  /// </summary>
  private GridTextAlignment GetColumnAlignment(string fieldName, GridColumnAlignment alignment) => alignment switch
  {
    GridColumnAlignment.Auto => this.GetAutoColumnAlignment(fieldName),
    GridColumnAlignment.Left => DevExpress.Blazor.GridTextAlignment.Left,
    GridColumnAlignment.Center => DevExpress.Blazor.GridTextAlignment.Center,
    GridColumnAlignment.Right => DevExpress.Blazor.GridTextAlignment.Right,
    _ => DevExpress.Blazor.GridTextAlignment.Auto
  };

  /// <summary>
  /// Sort orders map one to one, and unknown values mean unsorted.
  /// </summary>
  private DevExpress.Blazor.GridColumnSortOrder GetColumnSortOrder(Client.Components.General.Y_Grid.GridColumnSortOrder order) => order switch
  {
    Client.Components.General.Y_Grid.GridColumnSortOrder.None => DevExpress.Blazor.GridColumnSortOrder.None,
    Client.Components.General.Y_Grid.GridColumnSortOrder.Ascending => DevExpress.Blazor.GridColumnSortOrder.Ascending,
    Client.Components.General.Y_Grid.GridColumnSortOrder.Descending => DevExpress.Blazor.GridColumnSortOrder.Descending,
    _ => DevExpress.Blazor.GridColumnSortOrder.None
  };

  // ---------------- AUTO ALIGNMENT HESAPLAMALARI ----------------

  private DevExpress.Blazor.GridTextAlignment GetAutoColumnAlignment(string fieldName)
  {
    // GetPropertyType returns object for an unknown field name, and object is not numeric, so such
    // a column is left-aligned.
    Type propertyType = this.GetPropertyType(fieldName);
    if (propertyType == null)
      return DevExpress.Blazor.GridTextAlignment.Auto;
    // Nullable wrappers are removed before the test, so int? and decimal? are right-aligned just
    // like int and decimal.
    Type underlyingType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
    return this.IsNumericType(underlyingType) ? DevExpress.Blazor.GridTextAlignment.Right : DevExpress.Blazor.GridTextAlignment.Left;
  }

  private string GetColumnDisplayFormat(string fieldName, string format)
  {
    // An explicit column format always wins over the automatic one.
    if (!string.IsNullOrEmpty(format))
      return format;
    Type propertyType = this.GetPropertyType(fieldName);
    if (propertyType == null)
      return null;
    // Numeric properties, nullable or not, default to "N2". For example, a decimal 1234.5 shows
    // with two decimals and culture-specific grouping, such as 1,234.50. Other types get no
    // format.
    return IsNumericType(Nullable.GetUnderlyingType(propertyType) ?? propertyType) ? "N2" : null;
  }

  // ---------------- EDITOR (HÜCRE VERİ TÜRLERİ) BELİRLEME ----------------
  private RenderFragment RenderEditor(GridColumnConfig column, TItem model, int visibleIndex)
  {
    // The fragment captures column and model, so each render of a cell builds a new editor bound
    // to that row's edit model.
    return builder =>
    {
      // Eğer model gelmiyorsa hiçbir şey çizme
      if (model == null)
        return;

      // 1) ReadOnly hesabı
      bool isEditReadOnly = IsReadOnly ||
                    column.EditorReadOnly ||
                    (column.EditorReadOnlyCondition?.Invoke(model) == true);

      // Sequence numbers are counted at run time from zero, so different editor branches reuse the
      // same numbers for different content.
      int seq = 0;

      // Editörde basılan tuş, editörün kendi sütununa ve satırına gider; ızgarayı ızgaranın kendi onkeydown'u yeniden çizer
      builder.OpenElement(seq++, "div");
      // display: contents keeps the wrapper div out of layout, so the editor sizes as if it were
      // placed directly in the cell.
      builder.AddAttribute(seq++, "style", "display: contents");
      // The column's key handler receives the row model together with the key, so it knows which
      // row the key was pressed in.
      builder.AddAttribute(seq++, "onkeydown", (Action<KeyboardEventArgs>)(args => column.OnKeyDown?.Invoke(model, args)));

      switch (column.EditorType)
      {
        // Each typed input branch follows the same pattern: it reads the current value by property
        // name, binds Value, and writes back through SetPropertyValue before calling
        // OnValueChanged with the model.
        case GridEditorType.Text:
          builder.OpenComponent(seq++, typeof(QUAVINEXInput<string>));
          builder.AddAttribute(seq++, "InGrid", true);
          builder.AddAttribute(seq++, "ReadOnly", isEditReadOnly);
          {
            string textVal = GetPropertyValue<string>(model, column.FieldName);
            builder.AddAttribute(seq++, "Value", textVal);
            builder.AddAttribute(seq++, "ValueChanged",
              EventCallback.Factory.Create<string>(this,
                val =>
                {
                  SetPropertyValue(model, column.FieldName, val);
                  column.OnValueChanged?.Invoke(model);
                }));
          }
          // MaxCharacter is passed only when positive; zero or a negative value means no limit is
          // sent.
          if (column.MaxCharacter > 0)
            builder.AddAttribute(seq++, "MaxCharacter", column.MaxCharacter);
          builder.CloseComponent();
          break;

        case GridEditorType.Integer:
          builder.OpenComponent(seq++, typeof(QUAVINEXInput<int?>));
          builder.AddAttribute(seq++, "Type", InputGroupType.Int);
          builder.AddAttribute(seq++, "InGrid", true);
          builder.AddAttribute(seq++, "ReadOnly", isEditReadOnly);
          builder.AddAttribute(seq++, "MaxValue", column.MaxValue);
          builder.AddAttribute(seq++, "MinValue", column.MinValue);
          {
            // The value is read as int?. A long or other numeric property is converted with
            // Convert.ChangeType, and a null or unconvertible value becomes null.
            int? intVal = GetPropertyValue<int?>(model, column.FieldName);
            builder.AddAttribute(seq++, "Value", intVal);
            builder.AddAttribute(seq++, "ValueChanged",
              EventCallback.Factory.Create<int?>(this,
                val =>
                {
                  SetPropertyValue(model, column.FieldName, val);
                  column.OnValueChanged?.Invoke(model);
                }));
          }
          builder.CloseComponent();
          break;

        case GridEditorType.Double:
          builder.OpenComponent(seq++, typeof(QUAVINEXInput<double?>));
          builder.AddAttribute(seq++, "Type", InputGroupType.Double);
          builder.AddAttribute(seq++, "InGrid", true);
          builder.AddAttribute(seq++, "ReadOnly", isEditReadOnly);
          builder.AddAttribute(seq++, "MaxValue", column.MaxValue);
          builder.AddAttribute(seq++, "MinValue", column.MinValue);
          {
            double? dblVal = GetPropertyValue<double?>(model, column.FieldName);
            builder.AddAttribute(seq++, "Value", dblVal);
            builder.AddAttribute(seq++, "ValueChanged",
              EventCallback.Factory.Create<double?>(this,
                val =>
                {
                  SetPropertyValue(model, column.FieldName, val);
                  column.OnValueChanged?.Invoke(model);
                }));
          }
          // The double editor gets only the column's explicit DisplayFormat, not the automatic
          // "N2" used for display cells.
          if (!string.IsNullOrEmpty(column.DisplayFormat))
            builder.AddAttribute(seq++, "DisplayFormat", column.DisplayFormat);
          builder.CloseComponent();
          break;

        case GridEditorType.Date:
          builder.OpenComponent(seq++, typeof(QUAVINEXInput<DateTime?>));
          builder.AddAttribute(seq++, "Type", InputGroupType.Date);
          builder.AddAttribute(seq++, "InGrid", true);
          builder.AddAttribute(seq++, "ReadOnly", isEditReadOnly);
          {
            DateTime? dtVal = GetPropertyValue<DateTime?>(model, column.FieldName);
            builder.AddAttribute(seq++, "Value", dtVal);
            builder.AddAttribute(seq++, "ValueChanged",
              EventCallback.Factory.Create<DateTime?>(this,
                val =>
                {
                  SetPropertyValue(model, column.FieldName, val);
                  column.OnValueChanged?.Invoke(model);
                }));
          }
          builder.CloseComponent();
          break;

        case GridEditorType.Checkbox:
          // In edit mode the checkbox is shown disabled and has no change handler, so values are
          // changed only from the display-mode checkbox.
          builder.OpenComponent<DxCheckBox<bool?>>(seq++);

          builder.AddAttribute(seq++, "Checked", this.GetPropertyValue<bool>(model, column.FieldName));
          builder.AddAttribute(seq++, "Enabled", false);
          
          // 3) IndeterminateState aktif:
          builder.AddAttribute(seq++, "AllowIndeterminateStateByClick", true);
          builder.AddAttribute(seq++, "Alignment", CheckBoxContentAlignment.Center);
          builder.CloseComponent();
          break;

        case GridEditorType.ComboBox:
          // A combo box is drawn only when a sync or async data source exists; otherwise the cell
          // stays empty inside its wrapper.
          if (column.ComboBoxDataSource != null || column.ComboBoxDataSourceAsync != null)
          {
            IEnumerable<object> dataSourceObj = null;
            if (column.ComboBoxDataSource != null)
            {
              // When both sources are set, the async result replaces the sync list.
              dataSourceObj = column.ComboBoxDataSource();
            }
            if (column.ComboBoxDataSourceAsync != null)
            {
              // Çizim beklemez: satır için bir kez yüklenir, yüklenince ızgara yeniden çizilir
              if (!_comboBoxLoads.TryGetValue(column, out var load) || !ReferenceEquals(load.Model, model))
              {
                // The async source is called with a tuple of a default first element and the row
                // model. The task is cached per column and restarted only when a different model
                // instance is being edited. While it is still running, a continuation calls
                // StateHasChanged through InvokeAsync so the grid redraws once the data arrives.
                _comboBoxLoads[column] = load = (model, column.ComboBoxDataSourceAsync((default, model)));
                if (!load.Data.IsCompleted)
                  _ = load.Data.ContinueWith(_ => InvokeAsync(StateHasChanged), TaskScheduler.Default);
              }
              // Until the task completes the combo box gets an empty list, so for a moment the
              // editor shows no items.
              dataSourceObj = load.Data.IsCompleted ? load.Data.GetAwaiter().GetResult() : Enumerable.Empty<object>();
            }
            // The item type comes from the runtime type of the first item. An empty list gives
            // object, so the combo box type can change once data arrives.
            Type elementType = dataSourceObj.FirstOrDefault()?.GetType() ?? typeof(object);
            // The value type is the edited property's type, or object for an unknown field. That
            // decides both the combo box's value type and the callback's parameter type.
            Type valueType = GetPropertyType(column.FieldName);

            // Enumerable.Cast is invoked through reflection to turn the untyped list into
            // IEnumerable of the item type, which DxComboBox<TData, TValue> needs for its Data
            // parameter.
            object castDataSource = typeof(Enumerable)
              .GetMethod("Cast")
              .MakeGenericMethod(elementType)
              .Invoke(null, new object[] { dataSourceObj });

            // This picks the Create<T>(object, Action<T>) overload of EventCallbackFactory. Single
            // requires exactly one method with that shape, and it is then closed over the
            // property's value type, such as int? for a nullable int field.
            var createMethod = typeof(EventCallbackFactory)
              .GetMethods(BindingFlags.Public | BindingFlags.Instance)
              .Single(m =>
                  m.Name == "Create" &&
                  m.IsGenericMethodDefinition &&
                  m.GetParameters().Length == 2 &&
                  // 1) object
                  m.GetParameters()[0].ParameterType == typeof(object) &&
                  // 2) EventCallback => ( T ) => void
                  m.GetParameters()[1].ParameterType.IsGenericType
                  && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Action<>))
              .MakeGenericMethod(valueType);

            var valueParameter = Expression.Parameter(valueType, "value");
            

            // The non-generic SetPropertyValue overload is chosen because it takes object
            // arguments, which lets the expression box any value type.
            var setMethodGeneral = this.GetType()
              .GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
              .Single(m => m.Name == "SetPropertyValue" && !m.IsGenericMethod);

            // The expression calls SetPropertyValue on this component with the captured model, the
            // field name and the value converted to object.
            var callSetGeneral = Expression.Call(
              Expression.Constant(this),
              setMethodGeneral,
              Expression.Constant(model),
              Expression.Constant(column.FieldName),
              Expression.Convert(valueParameter, typeof(object))
            );

            List<Expression> bodyStatements = new List<Expression>() { callSetGeneral };
            
            // OnValueChanged is added as a second statement only when set, so the compiled action
            // first writes the property and then notifies the column.
            if (column.OnValueChanged != null)
            {
              var callOnValueChanged = Expression.Call(
                Expression.Constant(column.OnValueChanged),
                column.OnValueChanged.GetType().GetMethod("Invoke"),
                Expression.Constant(model));
              bodyStatements.Add(callOnValueChanged);
            }

            var body = Expression.Block(bodyStatements);

            // The block becomes an Action of the value type and is compiled on every render of the
            // cell.
            var lambda = Expression.Lambda(
              typeof(Action<>).MakeGenericType(valueType),
              body,
              valueParameter
            );
            var compiledAction = lambda.Compile();

            // The result is a boxed EventCallback of the value type, passed as ValueChanged so the
            // combo box sees the type it expects.
            var eventCallback = createMethod.Invoke(EventCallback.Factory, new object[] {
              this,         
              compiledAction 
            });
            
            // For example, items of a class C bound to an int? property produce DxComboBox<C,
            // int?>.
            Type cBoxType = typeof(DxComboBox<,>).MakeGenericType(elementType, valueType);
            
            builder.OpenComponent(seq++, cBoxType);
            builder.AddAttribute(seq++, "ReadOnly", isEditReadOnly);           
            builder.AddAttribute(seq++, "Data",           castDataSource);
            builder.AddAttribute(seq++, "Value",     GetPropertyValue<object>(model, column.FieldName));
            builder.AddAttribute(seq++, "ValueChanged",    eventCallback);
            builder.AddAttribute(seq++, "CssClass",     "fs-6");
            builder.AddAttribute(seq++, "DropDownBodyCssClass", "fs-6");
            // TextFieldName and ValueFieldName are passed only when set; without them the combo
            // box shows and returns whole items.
            if (!string.IsNullOrEmpty(column.TextFieldName))
              builder.AddAttribute(seq++, "TextFieldName",  column.TextFieldName);

            if (!string.IsNullOrEmpty(column.ValueFieldName))
              builder.AddAttribute(seq++, "ValueFieldName", column.ValueFieldName);
          
            builder.CloseComponent();
          }
          break;

        case GridEditorType.ReadOnly:
          {
            // Read-only cells show the value's ToString, or an empty string for null.
            builder.AddContent(seq++, GetPropertyValue<object>(model, column.FieldName)?.ToString() ?? "");
          }
          break;

        case GridEditorType.Custom:
          if (column.CustomTemplate != null)
          {
            builder.AddContent(seq++, column.CustomTemplate(model));
          }
          break;

        case GridEditorType.PageSelectBox:
          {
            Type pageSelectBoxPageType = column.PageSelectBoxPageType;
            Type selectBoxModelType = column.SelectBoxModelType;
            Type modernPageSelectBoxGridModelType = column.ModernPageSelectBoxGridModelType;

            // Without both a page type and a select-box model type, nothing is rendered for this
            // editor.
            if (pageSelectBoxPageType == null || selectBoxModelType == null)
            {
              break;
            }
            // This assignment changes the shared column config. From then on the value is read and
            // written through FieldName unless ValueFieldName was set.
            column.ValueFieldName ??= column.FieldName;

            Type selectBoxType = typeof(ModernPageSelectBox<,>).MakeGenericType(selectBoxModelType, pageSelectBoxPageType);
            // With a grid model type, the three-parameter ModernPageSelectBox_1 is used in place
            // of the two-parameter component.
            if (column.ModernPageSelectBoxGridModelType != null && modernPageSelectBoxGridModelType != null)
            {
              selectBoxType = typeof(ModernPageSelectBox_1<,,>).MakeGenericType(selectBoxModelType, modernPageSelectBoxGridModelType, pageSelectBoxPageType);
            }

            builder.OpenComponent(seq++, selectBoxType);
            
            // The key ties each select box instance to its field and visible row index, so moving
            // to another row creates a new component instead of reusing the old state.
            builder.SetKey($"{column.FieldName}_{visibleIndex}");
            builder.AddAttribute(seq++, "InGrid", true);
            
            builder.AddAttribute(seq++, "CssClass", "d-flex p-0 fs-6 btn-group-focus-visible bg-none-input-grid");
            
            // The selected value is read and written as int?, so the bound property has to hold an
            // integer key.
            builder.AddAttribute(seq++, "Value", GetPropertyValue<int?>(model, column.ValueFieldName));
            builder.AddAttribute(seq++, "ValueChanged",
              EventCallback.Factory.Create<int?>(this, val =>
              {
                SetPropertyValue(model, column.ValueFieldName, val);
                column.OnValueChanged?.Invoke(model);
              }));
            
            if (column.ModernPageSelectBoxTextExpression is not null)
              builder.AddAttribute(seq++, "DisplayTextExpression", column.ModernPageSelectBoxTextExpression);
            builder.AddAttribute(seq++, "IsMultipleSelect", column.IsMultipleSelect);
            builder.AddAttribute(seq++, "PageFunctions", this.Config.SelectBoxPageFunctions);
            
            // The same DevExtremeDataSource is passed whichever branch runs; the branches differ
            // only in the type value computed locally.
            if(column.ModernPageSelectBoxDevExtremeDataSource != null)
            {
              if (modernPageSelectBoxGridModelType != null)
              { 
                Type selectBoxGridDataSourceType = typeof(QuavinexSelectBoxGridDataSource<,,>).MakeGenericType(selectBoxModelType,
                    modernPageSelectBoxGridModelType, pageSelectBoxPageType);
                builder.AddAttribute(seq++, "DevExtremeDataSource", column.ModernPageSelectBoxDevExtremeDataSource);
              }
              else
              {
                Type selectBoxGridDataSourceType = typeof(QuavinexSelectBoxGridDataSource<, >).MakeGenericType( selectBoxModelType,
                    pageSelectBoxPageType);
                builder.AddAttribute(seq++, "DevExtremeDataSource", column.ModernPageSelectBoxDevExtremeDataSource);
              }
            }

            if(column.ModernPageSelectBoxGridColumns != null)
            {
              builder.AddAttribute(seq++, "GridColumns", column.ModernPageSelectBoxGridColumns);
            }
            
            if (column.OnSelected != null)
            {
              // This looks up the same Create<T>(object, Action<T>) overload, closed over the
              // select-box model type.
              var eventCallbackMethod = typeof(EventCallbackFactory)
                  .GetMethods()
                  .Where(m => m.Name == "Create" && m.IsGenericMethod)
                  .Where(m => {
                      var parameters = m.GetParameters();
                      return parameters.Length == 2 && 
                          parameters[0].ParameterType == typeof(object) && 
                          parameters[1].ParameterType.IsGenericType &&
                          parameters[1].ParameterType.GetGenericTypeDefinition() == typeof(Action<>);
                  })
                  .Single()
                  .MakeGenericMethod(selectBoxModelType);

              var callbackDelegate = eventCallbackMethod.Invoke(EventCallback.Factory, new object[] {
                  this,
                  new Action<object>(val => column.OnSelected?.Invoke(model, val))
              });

              builder.AddAttribute(seq++, "SelectedItemChanged", callbackDelegate);
            }

            if (column.OnMultipleSelected != null)
            {
              // The proxy and callback helpers are generic, so they are closed over the model type
              // by reflection to produce an EventCallback of a typed List.
              var method = this.GetType().GetMethod("MultipleSelectedProxy", 
                  BindingFlags.NonPublic | BindingFlags.Instance)!;
              
              var genericMethod = method.MakeGenericMethod(selectBoxModelType);

              var actionDelegate = genericMethod.Invoke(this, new object[] { column, model });

              var createMethod = this.GetType()
                  .GetMethod("CreateEventCallback", 
                  BindingFlags.NonPublic | BindingFlags.Instance)
                  .MakeGenericMethod(selectBoxModelType);

              var eventCallback = createMethod.Invoke(this, new object[] { actionDelegate });

              builder.AddAttribute(seq++, "SelectedItemsChanged", eventCallback);
            }

            
            if (column.ModernPageSelectBoxCustomGet != null)
            {
              // The untyped key lookup is wrapped into a Func<int, T> of the model type.
              var createActionMethod = this.GetType()
                .GetMethod("CreateTypedCustomGetAction", BindingFlags.Instance | BindingFlags.NonPublic)!
                .MakeGenericMethod(selectBoxModelType);
                
              var typedAction = createActionMethod.Invoke(this, new object[] { column.ModernPageSelectBoxCustomGet });
              builder.AddAttribute(seq++, "CustomGetItem", typedAction);
            }
            
            if (column.CustomTextGetAction != null)
            {
              // The untyped text lookup is wrapped the same way, as Func<string, T>.
              var createTextActionMethod = this.GetType()
                .GetMethod("CreateTypedCustomTextGetAction", BindingFlags.Instance | BindingFlags.NonPublic)!
                .MakeGenericMethod(selectBoxModelType);
                
              var typedAction = createTextActionMethod.Invoke(this, new object[] { column.CustomTextGetAction });
              builder.AddAttribute(seq++, "CustomTextGetItem", typedAction);
            }

            if (column.OnSelecting != null)
            {
              // The selecting handler is adapted to the model type and also captures the row
              // model.
              var createSelectingMethod = this.GetType()
                .GetMethod("CreateSelectingCallback", BindingFlags.Instance | BindingFlags.NonPublic)!
                .MakeGenericMethod(selectBoxModelType);

              var selectingCallback = createSelectingMethod.Invoke(this, new object[] { column.OnSelecting, model });
              builder.AddAttribute(seq++, "Selecting", selectingCallback);
            }

            builder.CloseComponent();
          }
          break;

        default:
          {

            // Editor types with no branch of their own fall back to plain text, the same as
            // ReadOnly.
            var value = GetPropertyValue<object>(model, column.FieldName);
            builder.AddContent(seq++, value?.ToString() ?? "");
          }
          break;
      }
      builder.CloseElement();
    };
  }


  private EventCallback<List<T>> CreateEventCallback<T>(Action<List<T>> action)
  {
    // Used by reflection from RenderEditor to build an EventCallback of a typed List.
    return EventCallback.Factory.Create(this, action);
  }

  private Action<List<T>> MultipleSelectedProxy<T>(GridColumnConfig column, object model)
  {
    // The returned lambda hands the row model and the typed list to OnMultipleSelected, and is a
    // no-op if that handler is later cleared.
    return list => column.OnMultipleSelected?.Invoke(model, list);
  }

  // 1) Tekil seçim için
  private Func<int, T> CreateTypedCustomGetAction<T>(Func<int, object> originalAction)
  {
    // A null result becomes default(T), which is null for reference types. A non-null result of
    // another type throws InvalidCastException from the cast.
    return (key) =>
    {
      var result = originalAction(key);
      if (result == null)
        return default(T); // null olabilir
      return (T)result; // tip uygunsa dönüşürür
    };
  }

  // 2) Text'ten kayıt çözme
  private Func<string, T> CreateTypedCustomTextGetAction<T>(Func<string, object> originalAction)
  {
    // Same rules as the key lookup: null becomes default(T), and a wrong type throws on the cast.
    return (text) =>
    {
      var result = originalAction(text);
      if (result == null)
        return default(T);
      return (T)result;
    };
  }

  /// <summary>
  /// Kullanicinin verdigi `Action<object, SelectBoxSelectingEventArgs<IBYMApiModel>>` 
  /// tipindeki delegate'i, 
  /// PageSelectBox'in beklediği `EventCallback<SelectBoxSelectingEventArgs<T>>` 
  /// hale getiriyor.
  /// </summary>
  private Microsoft.AspNetCore.Components.EventCallback<Client.Components.Models.SelectBoxSelectingEventArgs<T>> 
      CreateSelectingCallback<T>( 
          Action<object, Client.Components.Models.SelectBoxSelectingEventArgs<QUAVINEXModels.Interfaces.IBYMApiModel>> originalAction,
          object rowModel
         )
      where T : class, IBYMApiModel
  {
    // The typed event arguments are copied into shared arguments, the handler runs with the row
    // model, and then Cancel and Model are copied back. A model that is neither T nor null is
    // ignored, so the original selection stays.
    var action = new Action<Client.Components.Models.SelectBoxSelectingEventArgs<T>>(args =>
    {
      // 1) Kullanicinin isteginden gelen delegat
      var sharedArgs = new Client.Components.Models.SelectBoxSelectingEventArgs<IBYMApiModel>(args.Model)
      {
        Cancel = args.Cancel
      };

      originalAction(rowModel, sharedArgs);

      args.Cancel = sharedArgs.Cancel;

      if (sharedArgs.Model is T castModel)
      {
        args.Model = castModel;
      }
      else if (sharedArgs.Model == null)
      {
        args.Model = null;
      }
    });

    return EventCallback.Factory.Create<Client.Components.Models.SelectBoxSelectingEventArgs<T>>(this, action);
  }
  
  // ---------------- GENERIC PROPERTY GET/SET ----------------
  private TValue GetPropertyValue<TValue>(TItem model, string propertyName)
  {
    // Lookup uses TItem's public properties by name; an unknown name returns default(TValue).
    PropertyInfo propInfo = typeof(TItem).GetProperty(propertyName);
    if (propInfo == null)
      return default(TValue);

    object value = propInfo.GetValue(model);
    if (value == null)
      return default(TValue);

    // An exact type match returns without conversion, so strings and objects pass straight
    // through.
    if (value is TValue typed)
      return typed;

    try
    {
      // For example, an int value 5 read as double? converts to 5.0. A string "abc" read as int?
      // makes ChangeType throw, and the catch returns null.
      Type targetType = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
      return (TValue)Convert.ChangeType(value, targetType);
    }
    catch
    {
      return default(TValue);
    }
  }

  private void SetPropertyValue<TValue>(TItem model, string propertyName, TValue value)
  {
    // The property type must accept the value, and an unknown name is silently ignored.
    typeof(TItem).GetProperty(propertyName)?.SetValue(model, value);
  }

  private void SetPropertyValue(object model, string propertyName, object value)
  {
    // This overload looks up the property on the model's runtime type and is the one the compiled
    // combo box expression calls.
    model.GetType().GetProperty(propertyName)?.SetValue(model, value);
  }

  private Type GetPropertyType(string propertyName)
  {
    // Unknown fields give object rather than null, so callers always get a type.
    return typeof(TItem).GetProperty(propertyName)?.PropertyType ?? typeof(object);
  }

  private bool IsNumericType(Type type)
  {
    // Only the built-in integral, floating-point and decimal type codes count as numeric. Nullable
    // wrappers must already be removed, since Nullable<T> reports TypeCode.Object.
    return Type.GetTypeCode(type) is
        TypeCode.SByte or TypeCode.Byte or
        TypeCode.Int16 or TypeCode.UInt16 or
        TypeCode.Int32 or TypeCode.UInt32 or
        TypeCode.Int64 or TypeCode.UInt64 or
        TypeCode.Single or TypeCode.Double or
        TypeCode.Decimal;
  }

  // EditModelSaving olayının tekrar tekrar tetiklenmesini önlemek için flag eklendi
  private async Task OnEditModelSaving(DevExpress.Blazor.GridEditModelSavingEventArgs args)
  {
    // Eğer zaten işlem devam ediyorsa (tekrar tetiklendiyse) hemen çıkıyoruz
    if (_isProcessingEdit)
      return;
    // The flag is cleared in finally, so an exception from the caller's handler cannot leave
    // saving permanently blocked.
    _isProcessingEdit = true;
    try
    {
      TItem oldItem = args.DataItem as TItem;
      TItem newItem = args.EditModel as TItem;

      // The old item's index is taken before the caller's handler runs, so a valid update replaces
      // the row at its original position.
      int index = -1;
      if (oldItem != null)
        index = this.DataSource.IndexOf(oldItem);

      if (this.EditModelSaving.HasDelegate)
      {
        // The caller's EditModelSaving handler runs before validation and before DataSource is
        // changed.
        await this.EditModelSaving.InvokeAsync(args);
      }

      // If the edit model is not a TItem, DataSource is left untouched.
      if (newItem == null)
        return;

      if (args.IsNew)
      {
        // An invalid new row is refused by cancelling the save; nothing is added.
        if (!this.IsRowValid(newItem))
        {
          args.Cancel = true;
          _isProcessingEdit = false;
          return;
        }
        this.DataSource.Add(newItem);
      }
      else
      {
        if (!this.IsRowValid(newItem))
        {
          // Güncelleme geçersizse, düzenlenmiş satırı kaldırıyoruz.
          this.DataSource.Remove(newItem);
          args.Cancel = true;
          _isProcessingEdit = false;
          await InvokeAsync(StateHasChanged);
          return;
        }

        // A valid edit replaces the row found at the old index. If the old item was not in the
        // list, the edit model is appended instead.
        if (oldItem != null && index >= 0)
        {
          this.DataSource[index] = newItem;
        }
        else
        {
          this.DataSource.Add(newItem);
        }
      }
    }
    finally
    {
      _isProcessingEdit = false;
    }
  }
  
  private async Task OnKeyDown(KeyboardEventArgs args)
  {
    // With InsertKey enabled, the Insert key acts like the add button, and the key still goes to
    // Config.OnKeyDown afterwards.
    if (Config.InsertKey && args.Key == "Insert")
      await this.AddNewRow();
    
    if(Config.OnKeyDown.HasValue)
      await Config.OnKeyDown.Value.InvokeAsync(args);
  }

  // Satır geçerlilik kontrolü
  private bool IsRowValid(TItem item)
  {
    // A caller-supplied IsValidRow takes precedence over the RequiredFieldName check.
    if (IsValidRow != null)
      return IsValidRow(item);

    // Eğer RequiredFieldName boşsa validation yapma, her zaman geçerli kabul et
    if (string.IsNullOrEmpty(RequiredFieldName))
      return true;

    // Eğer RequiredFieldName belirtilmişse sadece o alanı kontrol et
    var value = GetPropertyValue<object>(item, RequiredFieldName);
    // The required field counts as filled when it is not null, not blank text, not zero for int,
    // double or decimal, and not default DateTime. For example, an int of 0 or Guid.Empty fails,
    // while any non-string reference value passes.
    if (value == null)
      return false;
    if (value is string strVal)
      return !string.IsNullOrWhiteSpace(strVal);
    if (value is int intVal)
      return intVal != 0;
    if (value is double dblVal)
      return dblVal != 0;
    if (value is decimal decVal)
      return decVal != 0;
    if (value is DateTime dtVal)
      return dtVal != default(DateTime);
    if (value.GetType().IsValueType)
    {
      // Other value types are compared with their default instance, such as false for bool or 0
      // for long.
      object defaultVal = Activator.CreateInstance(value.GetType());
      return !value.Equals(defaultVal);
    }
    return true;
  }

  private void OnCustomizeEditModel(GridCustomizeEditModelEventArgs args)
  {
    // The caller's handler is started without being awaited.
    if (this.CustomizeEditModel.HasDelegate)
      this.CustomizeEditModel.InvokeAsync(args);
  }

  private async Task OnInternalSelectedDataItemsChanged(IReadOnlyList<object> items)
  {
    // The local copy is updated before the parent is notified, so this component's next render
    // uses the new list.
    SelectedDataItems = items;
    await SelectedDataItemsChanged.InvokeAsync(items);

    // Tek seçim senaryosu için:
    object localSelectedItem = items?.LastOrDefault();
    // The comparison is by reference, so SelectedDataItemChanged fires only when a different
    // instance becomes the last item.
    if (SelectedDataItem != localSelectedItem)
    {
      SelectedDataItem = localSelectedItem;
      await SelectedDataItemChanged.InvokeAsync(localSelectedItem);
    }
  }

  #region AddNewRow
  public async Task AddNewRow()
  {
    // Does nothing before the grid reference is captured or while the grid is read-only.
    if (GridRef == null || IsReadOnly)
      return;

    // Eğer bir düzenleme varsa, önce değişiklikleri kaydetmeyi dene
    if (GridRef.IsEditing() || GridRef.IsEditingNewRow())
    {
      // A pending edit is saved first, which runs OnEditModelSaving and its validation, and a 50
      // ms pause follows before the last row is checked.
      await GridRef.SaveChangesAsync();
      
      await Task.Delay(50);
    }

    // Yeni satır ekleyebilmek için bir üst satır mevcut ve geçerli olmalı
    if (HasInvalidEmptyRow())
    {
      // If the last row is still invalid, editing goes back to it at Config.EditNewColumnName
      // instead of opening another new row.
      await StartEditDataItemAsync(DataSource.Last(), Config.EditNewColumnName);
      return;
    }

    await StartEditNewRowAsync();
  }

  private bool HasInvalidEmptyRow()
  {
    // An empty list has no invalid row, so the first row can always be added.
    if (DataSource.Count == 0)
      return false;

    TItem emptyRow = DataSource.Last();
    return !IsRowValid(emptyRow);
  }
  #endregion

  #region Delete

  private async Task OnDeleteRow(int visibleIndex)
  {
    // Out-of-range indexes are rejected against the DataSource count before anything changes.
    if (GridRef == null || IsReadOnly || visibleIndex < 0 || visibleIndex >= DataSource.Count)
      return;

    if (GridRef.IsEditing() || GridRef.IsEditingNewRow())
    {
      // Any open edit is cancelled so the edited row is not saved after it has been removed.
      await GridRef.CancelEditAsync();
    }
    
    // The item is fetched through the grid's visible index rather than DataSource order, so the
    // removed item matches what was clicked under sorting.
    TItem removedItem = (TItem)GridRef.GetDataItem(visibleIndex);
    DataSource.Remove(removedItem);
    Reload();

    // RowDelete gets the removed item and its visible index after the list and grid are already
    // updated.
    await RowDelete.InvokeAsync(new GridRowDeleteEventArgs(removedItem, visibleIndex));
    await InvokeAsync(StateHasChanged);
  }
  #endregion
  
  public void Reload()
  {
    // Every wrapper below forwards to GridRef and does nothing, or returns null or false, before
    // the reference is captured.
    GridRef?.Reload();
  }

  public async Task RefreshGrid()
  {
    if (GridRef != null)
      await InvokeAsync(StateHasChanged);
  }

  public async Task StartEditNewRowAsync(string fieldName = null)
  {
    if (GridRef != null)
      await GridRef.StartEditNewRowAsync(fieldName);
  }

  public async Task StartEditDataItemAsync(object dataItem, string fieldName = null)
  {
    if (GridRef != null)
    {
      if (fieldName != null)
        await GridRef.StartEditDataItemAsync(dataItem, fieldName);
      else
        await GridRef.StartEditDataItemAsync(dataItem, null);
    }
  }

  public async Task StartEditRowAsync(int visibleIndex, string fieldName = null)
  {
    if (GridRef != null)
    {
      if (fieldName != null)
        await GridRef.StartEditRowAsync(visibleIndex, fieldName);
      else
        await GridRef.StartEditRowAsync(visibleIndex, null);
    }
  }

  public async Task SaveChangesAsync()
  {
    if (GridRef != null)
      await GridRef.SaveChangesAsync();
  }

  public async Task CancelEditAsync()
  {
    if (GridRef != null)
      await GridRef.CancelEditAsync();
  }

  public bool IsEditing()
  {
    return GridRef?.IsEditing() ?? false;
  }

  public bool IsEditingNewRow()
  {
    return GridRef?.IsEditingNewRow() ?? false;
  }

  public EditContext GetEditContext()
  {
    return GridRef?.GetEditContext();
  }

  public object GetDataItem(int visibleIndex)
  {
    return GridRef?.GetDataItem(visibleIndex);
  }

  public object GetFocusedDataItem()
  {
    return GridRef?.GetFocusedDataItem();
  }

  public void SelectRow(int visibleIndex, bool deselectItems = true)
  {
    // By default the current selection is cleared first, so the call selects just this row.
    if (deselectItems)
      GridRef?.DeselectDataItems(GridRef?.SelectedDataItems);
    GridRef?.SelectRow(visibleIndex, true);
  }

  public void DeselectDataItem(object dataItem)
  {
    GridRef?.DeselectDataItem(dataItem);
  }

  public async Task DeselectAllAsync()
  {
    if (GridRef != null)
      await GridRef.DeselectAllAsync();
  }

  public async Task SelectAllAsync()
  {
    if (GridRef != null)
      await GridRef.SelectAllAsync(true);
  }

  public bool? IsRowSelected(int visibleIndex)
  {
    // Null means no row exists at the index or the grid is not yet available.
    var dataItem = GetDataItem(visibleIndex);
    if (dataItem == null)
      return null;
    return GridRef?.IsDataItemSelected(dataItem);
  }

  public IReadOnlyList<object> GetSelectedDataItems()
  {
    return GridRef?.SelectedDataItems;
  }

  public List<T> GetSelectedDatas<T>() where T : class
  {
    // Cast throws if any selected item is not a T; with no grid reference an empty list is
    // returned.
    return GridRef?.SelectedDataItems?.Cast<T>().ToList() ?? new List<T>();
  }

  public IReadOnlyList<IGridDataColumn> GetDataColumns()
  {
    return GridRef?.GetDataColumns();
  }

  public IReadOnlyList<IGridColumn> GetVisibleColumns()
  {
    return GridRef?.GetVisibleColumns();
  }

  /// <summary>
  /// Meant to be paired with EndUpdate around batches of changes to the grid.
  /// </summary>
  public void BeginUpdate()
  {
    GridRef?.BeginUpdate();
  }

  public void EndUpdate()
  {
    GridRef?.EndUpdate();
  }

  [Parameter]
  public GridConfig Config { get; set; } = new GridConfig();

  [Parameter]
  public List<GridColumnConfig> Columns { get; set; } = new List<GridColumnConfig>();

  [Parameter]
  public List<TItem> DataSource { get; set; } = new List<TItem>();

  /// <summary>
  /// Setting this to false passes null data to the grid whichever source is set.
  /// </summary>
  [Parameter]
  public bool LoadData { get; set; } = true;

  [Inject]
  private IStringLocalizer<Resource> Localizer { get; set; }

  [Inject]
  private PermissionManager permissionManager { get; set; }

  [Inject]
  private NavigationManager Navigation { get; set; }

  [Inject]
  private ShortcutManager ShortcutManager { get; set; }

  [Inject]
  private LoadingManager LoadingManager { get; set; }

  public void DisableEditing()
  {
    // The cancel is started without being awaited, and then IsReadOnly is flipped and the grid
    // reloaded and re-rendered. A parent that passes IsReadOnly sets it again when it re-renders
    // with new parameters.
    CancelEditAsync();
    IsReadOnly = true;
    Reload();
    InvokeAsync(() =>
    {
      StateHasChanged();
    });
  }

  public void EnableEditing()
  {
    // The mirror of DisableEditing: any open edit is cancelled before editing is allowed again.
    CancelEditAsync();
    IsReadOnly = false;
    Reload();
    InvokeAsync(() =>
    {
      StateHasChanged();
    });
  }

}
}
