/*
 * Wraps a DevExpress context menu and keeps a list of menu item render fragments. The AddItem
 * overloads build DxContextMenuItem fragments from text, a CSS class, an optional icon class and a
 * click callback, or take a ready-made fragment, and ClearItems empties that list. ShowAsync opens
 * the menu for a mouse event, and SetItems puts a fragment straight into the menu's Items without
 * touching the list.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using Client.Components.Utilities;
using Client.Services;
using Client.Components.Resources;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;


namespace Client.Components.General
{
    public partial class ContextMenu:ComponentBase
    {
        /// <summary>
        /// Bound through a component reference; ShowAsync tolerates it being null, while SetItems
        /// needs it assigned first.
        /// </summary>
        DxContextMenu menu { get; set; }
        /// <summary>
        /// Filled by the AddItem overloads in call order and emptied only by ClearItems.
        /// </summary>
        List<RenderFragment> fragments = new();

        [Inject]
        private IStringLocalizer<Resource> Localizer { get; set; }
        [Inject]
        PermissionManager permissionManager { get; set; }
        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private ShortcutManager ShortcutManager { get; set; }
        [Inject]
        private LoadingManager LoadingManager { get; set; }
        public async Task ShowAsync(MouseEventArgs e)
        {
            // If the reference is not yet bound, as before the first render, nothing is shown and
            // no error is raised.
            menu?.ShowAsync(e);
        }

        public async Task SetItems(RenderFragment fragment)
        {
            // Replaces the menu's Items directly, so fragments gathered through AddItem play no
            // part here.
            menu.Items = fragment;
        }

        public void AddItem(string Text, string CssClass, EventCallback<ContextMenuItemClickEventArgs> eventCallback)
        {
            RenderFragment fragment = builder =>
            {
                builder.OpenComponent<DxContextMenuItem>(0);
                builder.AddAttribute(1, "Text", Text);
                builder.AddAttribute(2, "CssClass", CssClass);
                // Passing this as receiver makes Blazor re-render this component after the
                // caller's handler runs.
                builder.AddAttribute(3, "Click", EventCallback.Factory.Create<ContextMenuItemClickEventArgs>(this, eventCallback));
                builder.CloseComponent();
            };
            fragments.Add(fragment);
        }
        public void AddItem(string Text, string CssClass, string Icon,EventCallback<ContextMenuItemClickEventArgs> eventCallback)
        {
            RenderFragment fragment = builder =>
            {
                builder.OpenComponent<DxContextMenuItem>(0);
                // The icon attribute takes sequence 1 here, so the numbering differs from the
                // other overload; numbers only need to stay consistent within one fragment.
                builder.AddAttribute(1, "IconCssClass", Icon);
                builder.AddAttribute(2, "Text", Text);
                builder.AddAttribute(3, "CssClass", CssClass);
                builder.AddAttribute(4, "Click", EventCallback.Factory.Create<ContextMenuItemClickEventArgs>(this, eventCallback));
                builder.CloseComponent();
            };
            fragments.Add(fragment);
        }
        public async Task AddItem(RenderFragment fragment)
        {
            fragments.Add(fragment);
        }

        public async void ClearItems()
        {
            fragments.Clear();
        }
    }
}
