/*
 * Base for Blazor components that show a list of TModel in a YGrid. A subclass supplies the
 * columns through DefineColumns and may override the grid settings, the new-row factory and the
 * hooks. Each row action edits DataSource in place, keeps removed rows in DeletedItems, asks
 * GridRef to reload and then awaits its matching hook. GridRef has to be assigned before
 * Grid_DeleteRow runs, because that method reads it without a null check.
 */
using Client.Components.General.Y_Grid;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Client.Components.Grid
{
    public abstract class GridPageBase<TModel> : ComponentBase where TModel : class, new()
    {
        #region Abstract Members
        protected abstract List<GridColumnConfig> DefineColumns();
        #endregion

        #region Virtual Properties
        /// <summary>
        /// Builds a new GridConfig on every read. The Id comes from the runtime subclass name in
        /// lower case, so a page class named StokPage gets grid-stokpage.
        /// </summary>
        protected virtual GridConfig GridConfig => new()
        {
            Id = $"grid-{GetType().Name.ToLower()}",
            Height = "45vh",

            #region Sorting/Paging Settings
            EnablePaging = false,
            EnableSorting = false,
            EnableVirtualScrolling = true,
            #endregion

            #region Row Actions
            ShowRowContextMenu = true,
            AllowSelectRowByClick = true,
            ShowAllRows = true,
            #endregion

            #region Text Settings
            TextWrapEnabled = false,
            #endregion

            #region Editing Settings
            EditOnKeyPress = true,
            EnterKeyDirection = GridEnterKeyDirection.Row,
            EditNewRowPosition = GridEditNewRowPosition.Bottom,
            ValidationEnabled = false,
            ShowCommandColumn = true,
            ShowSelectionColumn = true,
            #endregion
        };
        #endregion

        #region Properties
        private List<GridColumnConfig>? _cachedColumns;
        protected List<TModel> DataSource { get; set; } = new();
        /// <summary>
        /// DefineColumns runs on the first read only; the list is then cached, so later reads and
        /// GetColumnConfig all use that same list.
        /// </summary>
        protected List<GridColumnConfig> Columns => _cachedColumns ??= DefineColumns();
        protected YGrid<TModel> GridRef { get; set; } = default!;
        protected bool BelgeKilit { get; set; } = false;
        #endregion

        #region Helper Methods
        protected GridColumnsBuilder CreateColumns() => new GridColumnsBuilder();
        #endregion

        #region Action Handlers
        /// <summary>
        /// The new item is appended at the end of DataSource before the grid reloads, and
        /// OnItemAdded runs only after that.
        /// </summary>
        protected virtual async Task Grid_AddRow()
        {
            var newItem = CreateNewItem();
            DataSource.Add(newItem);
            GridRef?.Reload();
            await OnItemAdded(newItem);
        }

        protected virtual TModel CreateNewItem() => new TModel();

        protected virtual async Task Grid_DeleteRow(int visibleIndex)
        {
            // An out-of-range index, such as -1, skips the removal, the reload and the hook
            // entirely.
            if (visibleIndex >= 0 && visibleIndex < DataSource.Count)
            {
                var item = (TModel)GridRef.GetDataItem(visibleIndex);
                DataSource.Remove(item);
                DeletedItems.Add(item);
                GridRef?.Reload();
                await OnItemDeleted(item);
            }
        }

        protected virtual async Task Grid_DeleteSelectedRows()
        {
            // With no grid reference the list is empty, so nothing is removed, but OnItemsDeleted
            // still runs with that empty list.
            var selectedItems = GridRef?.GetSelectedDatas<TModel>() ?? new List<TModel>();
            foreach (var item in selectedItems)
            {
                DataSource.Remove(item);
                DeletedItems.Add(item);
            }
            GridRef?.Reload();
            await OnItemsDeleted(selectedItems);
        }

        protected virtual Task OnItemAdded(TModel item) => Task.CompletedTask;
        protected virtual Task OnItemDeleted(TModel item) => Task.CompletedTask;
        protected virtual Task OnItemsDeleted(List<TModel> items) => Task.CompletedTask;
        #endregion

        #region Value Change Handlers
        protected virtual Task OnValueChanged(TModel item, string fieldName, object? value) => Task.CompletedTask;
        #endregion

        #region Utility Methods
        protected GridColumnConfig? GetColumnConfig(string fieldName) =>
            Columns.FirstOrDefault(c => c.FieldName == fieldName);

        /// <summary>
        /// Looks up a public property by its exact name; a missing property, a null value or a
        /// value of another type gives default(TValue).
        /// </summary>
        protected TValue? GetValue<TValue>(TModel item, string propertyName) =>
            typeof(TModel).GetProperty(propertyName)?.GetValue(item) is TValue value ? value : default;

        /// <summary>
        /// Does nothing when TModel has no public property of that name.
        /// </summary>
        protected void SetValue<TValue>(TModel item, string propertyName, TValue value) =>
            typeof(TModel).GetProperty(propertyName)?.SetValue(item, value);

        /// <summary>
        /// Every row removed by the delete actions is added here, and nothing in this class clears
        /// it.
        /// </summary>
        protected List<TModel> DeletedItems { get; set; } = new();
        #endregion
    }
}
