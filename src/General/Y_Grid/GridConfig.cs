/*
 * A mutable options object for a grid, plus a small event-args type describing a row deletion.
 * Most members are auto-properties with defaults. Only EnablePaging has logic: setting it to true
 * also switches EnableVirtualScrolling off. Order of assignment matters, because setting
 * EnableVirtualScrolling back to true after enabling paging leaves both on, and nothing guards
 * that direction.
 */
using Client.Components.Interface;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Components.General.Y_Grid
{
    public class GridConfig
    {
        /// <summary>
        /// Each instance gets a new Guid in the N format, which is 32 hex digits without hyphens.
        /// The id is therefore "grid-" followed by 32 characters, so default ids of separate
        /// instances differ.
        /// </summary>
        public string Id { get; set; } = $"grid-{Guid.NewGuid():N}";
        public string Height { get; set; } = "45vh";
        public int PageSize { get; set; } = 50;
        public bool AllowChangePageSize { get; set; } = true;
        private bool _enablePaging = false;
        public bool EnablePaging
        {
            get => _enablePaging;
            // Turning paging off does not restore virtual scrolling, which stays false until it is
            // set again. Setting paging to true twice has no further effect.
            set
            {
                if (value == true)
                {
                    EnableVirtualScrolling = false; // 👈 Virtual Scroll'u kapat
                }
                _enablePaging = value; // 👈 EnablePaging'i bir kez set et
            }
        }

        public bool EnableSorting { get; set; } = true;
        public bool EnableVirtualScrolling { get; set; } = true;
        public bool AllowSelectRowByClick { get; set; } = true;
        public bool ShowFilterRow { get; set; } = true;
        public bool ShowAllRows { get; set; } = false;
        public bool TextWrapEnabled { get; set; } = false;
        public string EditNewColumnName { get; set; } = null;
        public GridEditNewRowPosition EditNewRowPosition { get; set; } = GridEditNewRowPosition.Bottom;
        public FooterDisplayMode FooterDisplayMode { get; set; } = FooterDisplayMode.Always;
        public bool ValidationEnabled { get; set; } = false;
        /// <summary>
        /// This property, EnterKeyDirection and EditMode have no initializer, so each starts at its
        /// enum's zero value.
        /// </summary>
        public ColumnResizeMode ColumnResizeMode { get; set; }
        public bool EditOnKeyPress { get; set; } = true;
        public GridEnterKeyDirection EnterKeyDirection { get; set; }
        public string KeyFieldName { get; set; } = null;
        public bool ShowRowContextMenu { get; set; } = true;
        public bool AutoCollapseDetailRow { get; set; } = true;
        public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.Multiple;
        public GridDetailRowDisplayMode DetailRowDisplayMode { get; set; } = GridDetailRowDisplayMode.Never;
        public bool ShowSelectionColumn { get; set; } = true;
        public bool ShowColumnChooser { get; set; } = true;
        public bool InsertKey { get; set; } = true;
        public GridEditMode EditMode { get; set; }
        public bool ShowCommandColumn { get; set; } = false;
        /// <summary>
        /// A nullable struct, so null means no handler was supplied, which is distinct from a
        /// default EventCallback.
        /// </summary>
        public EventCallback<KeyboardEventArgs>? OnKeyDown { get; set; }

        /// <summary>
        /// Not initialized, so this list is null until it is assigned, and code that iterates it
        /// must check for null first.
        /// </summary>
        public List<Func<object, Task>> SelectBoxPageFunctions { get; set; }
		public ITabLayoutPage Page { get; set; }
	}

    public class GridRowDeleteEventArgs
    {
        public object DataItem { get; set; }
        public int VisibleIndex { get; set; }

        /// <summary>
        /// The DeleteItem argument is stored as DataItem. The this qualifier is required because
        /// the VisibleIndex parameter shadows the property of the same name.
        /// </summary>
        public GridRowDeleteEventArgs(object DeleteItem, int VisibleIndex)
        {
            this.DataItem = DeleteItem;
            this.VisibleIndex = VisibleIndex;
        }
    }
}
