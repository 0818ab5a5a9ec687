/*
 * Turns a list of QuavinexRowContextMenuItem objects into a single RenderFragment of
 * DxContextMenuItem components. Each item gets its own fragment, and the returned fragment replays
 * them in list order. An empty list yields a fragment that renders nothing.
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
    public partial class ContextMenuItemList : ComponentBase
    {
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

        public RenderFragment ReturnItems(List<QuavinexRowContextMenuItem> items)
        {
            // Which items appear is fixed when ReturnItems is called, but their properties are
            // read only when the fragment renders.
            List<RenderFragment> fragments = new();
            items.ForEach(l => fragments.Add
            (
                builder =>
                {
                    // The closure captures the item, so a Text changed after ReturnItems but
                    // before rendering shows the new text.
                    builder.OpenComponent<DxContextMenuItem>(0);
                    builder.AddAttribute(1, "BeginGroup", l.BeginGroup);
                    builder.AddAttribute(2, "Text", l.Text);
                    // A null CssClass falls back to "fs-6"; an empty string is passed through
                    // unchanged.
                    builder.AddAttribute(3, "CssClass", l.CssClass ?? "fs-6");
                    // Binds the item's Click with this component as receiver, so Blazor re-renders
                    // it after the click handler.
                    builder.AddAttribute(4, "Click", EventCallback.Factory.Create<ContextMenuItemClickEventArgs>(this, l.Click));
                    // Nested item content is passed through as is, which lets an entry carry its
                    // own submenu.
                    builder.AddAttribute(5, "Items", l.Items);
                    builder.AddAttribute(6, "Enabled", l.Enabled);
                    builder.AddAttribute(7, "SubMenuTemplate", l.SubMenuTemplate);
                    builder.CloseComponent();
                }
            ));

            return builder =>
            {
                foreach (var fragment in fragments)
                {
                    fragment(builder);
                }
            };
        }
    }
}
