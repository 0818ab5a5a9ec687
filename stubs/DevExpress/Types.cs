// Stands in for DevExpress Blazor: the non-grid enums, mask constants, contexts, event args, interfaces and options.
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor
{
    public enum BindValueMode { OnLostFocus, OnInput }
    /// <summary>
    /// This stub keeps three members; DevExpress's ButtonRenderStyle has others as well, such as
    /// Info, Success, Warning and Link.
    /// </summary>
    public enum ButtonRenderStyle { Primary, Secondary, Danger }
    public enum CheckBoxContentAlignment { Default, Center }
    public enum CheckType { Checkbox }
    public enum DataEditorClearButtonDisplayMode { Auto, Never }
    public enum DatePickerDisplayMode { DropDown, Calendar }
    public enum DeviceSize { XSmall }
    public enum DrawerMode { Shrink }
    public enum DrawerPosition { Left, Right }
    public enum DropDownCloseMode { Close, Strict }
    public enum DropDownPositionMode { Bottom, Popup }
    public enum DropDownWidthMode { ContentOrEditorWidth, EditorWidth }
    public enum HorizontalAlignment { Left, Center, Right }
    public enum VerticalAlignment { Top, Center, Bottom }
    public enum VerticalEdge { Top, Bottom }
    public enum ListBoxSelectionMode { Single, Multiple }
    public enum ListRenderMode { Entire, Virtual }
    public enum ListSearchFilterCondition { StartsWith, Contains }
    public enum ListSearchMode { Default, AutoSearch }
    public enum MaskCaretMode { Regular, Advancing }
    public enum MaskMode { Auto, Numeric, RegEx }
    public enum PopupCloseReason { Programmatically, CloseButtonClick, EscapePress, OutsideClick }
    public enum PopupContentLoadMode { OnDemand, Eager }
    public enum ProgressBarType { Horizontal }
    public enum SizeMode { Small, Medium, Large }
    public enum TabsRenderMode { AllTabs }
    public enum TabsScrollMode { NavButtons }
    public enum ToastAnimationType { None, Slide }
    public enum ToastRenderStyle { Primary, Success, Info, Warning, Danger }
    public enum ToastThemeMode { Light, Dark }

    /// <summary>Standard .NET date/time format strings used as masks and display formats.</summary>
    public static class DateTimeMask
    {
        public const string ShortDate = "d", LongDate = "D", ShortTime = "t", ShortDateTime = "g", LongDateTime = "F";
    }

    /// <summary>.NET numeric format strings; Percentage shows the value itself followed by "%".</summary>
    public static class NumericMask
    {
        public const string Percentage = "0.##'%'", Currency = "C";
    }

    public interface IPopupElementInfo { }
    public interface IContextMenuItemInfo { string Text { get; } }
    public interface IDropDownBox
    {
        object Value { get; set; }
        void BeginUpdate();
        void EndUpdate();
        void HideDropDown();
    }

    public class ComboBoxEditBoxDisplayTemplateContext<TData, TValue>(TData dataItem, TValue value) { public TData DataItem { get; } = dataItem; public TValue Value { get; } = value; }
    public class ComboBoxItemDisplayTemplateContext<TData>(TData dataItem) { public TData DataItem { get; } = dataItem; }
    public class DropDownBoxQueryDisplayTextContext(object value) { public object Value { get; } = value; }
    public class DropDownBoxTemplateContext(IDropDownBox box) { public IDropDownBox DropDownBox { get; } = box; }
    public class ContextMenuItemClickEventArgs(IContextMenuItemInfo itemInfo) { public IContextMenuItemInfo ItemInfo { get; } = itemInfo; }

    public class DropDownShownEventArgs { }
    public class DropDownClosedEventArgs { }
    public class PopupShowingEventArgs { }
    public class PopupShownEventArgs { }
    public class PopupClosedEventArgs { }
    public class PopupCreatedEventArgs { }
    public class PopupDisposedEventArgs { }
    public class PopupDragStartedEventArgs { }
    public class PopupDragCompletedEventArgs { }
    public class PopupResizeStartedEventArgs { }
    public class PopupResizeCompletedEventArgs { }
    public class PopupClosingEventArgs(PopupCloseReason closeReason)
    {
        public PopupCloseReason CloseReason { get; } = closeReason;
        public bool Cancel { get; set; }
    }

    public class UploadFileInfo { public string Name { get; set; } public long Size { get; set; } }
    public class FileUploadEventArgs(UploadFileInfo fileInfo) { public UploadFileInfo FileInfo { get; } = fileInfo; }

    public class ToastOptions
    {
        public string Id { get; set; }
        public string ProviderName { get; set; }
        public ToastThemeMode ThemeMode { get; set; }
        public ToastRenderStyle RenderStyle { get; set; }
        /// <summary>Null takes the provider's DisplayTime; TimeSpan.Zero keeps the toast until it is closed.</summary>
        public TimeSpan? DisplayTime { get; set; }
        public bool FreezeOnClick { get; set; }
        public bool ShowCloseButton { get; set; } = true;
    }

    public interface IToastNotificationService
    {
        void ShowToast(ToastOptions options);
        void ShowToast(ToastOptions options, RenderFragment content);
        void CloseToast(string id);
    }
}

namespace DevExpress.Blazor.Base { internal static class Marker { } }
namespace DevExpress.Blazor.Internal { internal static class Marker { } }
namespace DevExpress.Blazor.DataFilter.Internal { internal static class Marker { } }
namespace DevExpress.Data { internal static class Marker { } }
namespace DevExpress.Data.Filtering { internal static class Marker { } }
namespace DevExpress.Data.Linq { internal static class Marker { } }
namespace DevExpress.Data.Linq.Helpers { internal static class Marker { } }
