/*
 * Extends GridView into a grid whose cells become inline editors when focused. The component
 * cascades itself to the fragments passed as EditCellEditTemplate and EditCellDisplayTemplate,
 * then renders the base grid, so components placed in those fragments can register per-field edit
 * and display templates through the Add methods. Each build of the render tree replaces the cell
 * display template. A cell shows a focusable span until it gets focus; after that, that one cell
 * (matched by field name and data item) renders either the registered edit content or an editor
 * chosen by reflection from the property's type. Editors write changes straight back into the data
 * item through reflection.
 */
using QUAVINEXModels.Common;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Client.Components.General {
    public class EditableGridView : GridView {
        /// <summary>
        /// Identifies the single cell in edit mode as a pair of field name and data item, or null
        /// before any cell has been focused. The item is compared by reference, so the same object
        /// instance must come back from Data on later renders. Only the onfocus handler of a
        /// display span changes it.
        /// </summary>
        KeyValuePair<string, object>? focusElement;

        /// <summary>
        /// The cascading value is closed before the base grid renders, so it wraps only the two
        /// template fragments and not the grid output. Its purpose is to expose this instance to
        /// whatever those fragments contain.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<CascadingValue<EditableGridView>>(0);
            __builder.AddAttribute(1, "Value", this);
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.AddContent(3, EditCellEditTemplate);
                __builder2.AddMarkupContent(4, "\r\n    ");
                __builder2.AddContent(5, EditCellDisplayTemplate);
            }));
            __builder.CloseComponent();

            base.BuildRenderTree(__builder);
        }

        /// <summary>
        /// Builds a templated fragment that, given a data item, returns an editor fragment for one
        /// property, or null when the property type has no editor below. Each branch reads the
        /// current value, renders a DevExpress editor bound to it, and sets the property by
        /// reflection when the editor reports a change. editTemplate supplies only the mask or date
        /// format and may be null.
        /// </summary>
        RenderFragment<object> GetCellInput(PropertyInfo prop, GridColumnEditCellEdit editTemplate)
        {
            // A field name that is not a public property of the item's runtime type arrives here
            // as null, and the cell then stays in display mode.
            if (prop == null)
                return null;

            return context => {
                // The value is read each time the outer fragment is invoked, so after SetValue and
                // a re-render the editor gets the updated value rather than the first one
                // captured.
                object val = prop.GetValue(context);
                Type tInfo = prop.PropertyType;
                if (tInfo == typeof(string))
                {
                    // The value expression is built over this local wrapper's member, not over the
                    // item's property, so it points at a copy made when the fragment was invoked.
                    var tempProp = new FreeProperty<string>(val as string);
                    return builder => {
                        builder.OpenComponent<DxTextBox>(7);
                        builder.AddComponentParameter(8, "Text", val as string);
                        // SetValue receives a value of exactly the property's type, so the
                        // reflection call needs no conversion.
                        builder.AddComponentParameter(9, "TextChanged", EventCallback.Factory.Create<string>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(10, "TextExpression", (Expression<Func<string>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                // For a non-nullable property, GetValue returns a boxed value that is never null,
                // so the pattern test matches whenever the type test does; it exists to get a
                // typed local.
                if (tInfo == typeof(float) && val is float vFloat)
                {
                    var tempProp = new FreeProperty<float>(vFloat);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<float>>(11);
                        // With no registered edit template for the column, editTemplate is null
                        // and the mask parameter is passed as null.
                        builder.AddComponentParameter(12, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(13, "Value", vFloat);
                        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<float>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<float>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                // Nullable branches do not need a pattern match: a null property value gives null
                // through the as cast, so a null decimal? or float? shows an empty editor, and
                // clearing the editor writes null back.
                if (tInfo == typeof(float?))
                {
                    var tempProp = new FreeProperty<float?>(val as float?);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<float?>>(16);
                        builder.AddComponentParameter(17, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(18, "Value", val as float?);
                        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<float?>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(20, "ValueExpression", (Expression<Func<float?>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                // The decimal, double, int, byte, short, long and Int128 branches follow the same
                // two-step pattern as float, each with its own block of sequence numbers so that
                // no two branches share a frame number.
                if (tInfo == typeof(decimal) && val is decimal vDecimal)
                {
                    var tempProp = new FreeProperty<decimal>(vDecimal);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<decimal>>(21);
                        builder.AddComponentParameter(22, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(23, "Value", vDecimal);
                        builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<decimal>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(25, "ValueExpression", (Expression<Func<decimal>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(decimal?))
                {
                    var tempProp = new FreeProperty<decimal?>(val as decimal?);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<decimal?>>(26);
                        builder.AddComponentParameter(27, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(28, "Value", val as decimal?);
                        builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(30, "ValueExpression", (Expression<Func<decimal?>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(double) && val is double vDouble)
                {
                    var tempProp = new FreeProperty<double>(vDouble);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<double>>(31);
                        builder.AddComponentParameter(32, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(33, "Value", vDouble);
                        builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<double>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(35, "ValueExpression", (Expression<Func<double>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(double?))
                {
                    var tempProp = new FreeProperty<double?>(val as double?);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<double?>>(36);
                        builder.AddComponentParameter(37, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(38, "Value", val as double?);
                        builder.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<double?>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(40, "ValueExpression", (Expression<Func<double?>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(int) && val is int vInt)
                {
                    var tempProp = new FreeProperty<int>(vInt);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<int>>(41);
                        builder.AddComponentParameter(42, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(43, "Value", vInt);
                        builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<int>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(45, "ValueExpression", (Expression<Func<int>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(int?))
                {
                    var tempProp = new FreeProperty<int?>(val as int?);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<int?>>(46);
                        builder.AddComponentParameter(47, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(48, "Value", val as int?);
                        builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<int?>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(50, "ValueExpression", (Expression<Func<int?>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                // Dates use DxDateEdit, whose parameters are Date, DateChanged and DateExpression,
                // and the template's format goes to Format rather than Mask.
                if (tInfo == typeof(DateTime) && val is DateTime vDateTime)
                {
                    var tempProp = new FreeProperty<DateTime>(vDateTime);
                    return builder => {
                        builder.OpenComponent<DxDateEdit<DateTime>>(51);
                        builder.AddComponentParameter(52, "Format", editTemplate?.Format);
                        builder.AddComponentParameter(53, "Date", vDateTime);
                        builder.AddComponentParameter(54, "DateChanged", EventCallback.Factory.Create<DateTime>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(55, "DateExpression", (Expression<Func<DateTime>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(DateTime?))
                {
                    var tempProp = new FreeProperty<DateTime?>(val as DateTime?);
                    return builder => {
                        builder.OpenComponent<DxDateEdit<DateTime?>>(56);
                        builder.AddComponentParameter(57, "Format", editTemplate?.Format);
                        builder.AddComponentParameter(58, "Date", val as DateTime?);
                        builder.AddComponentParameter(59, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(60, "DateExpression", (Expression<Func<DateTime?>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                // Each branch compares the exact declared type, so a byte property never falls
                // into the int editor, and a type missing from this chain gets no editor.
                if (tInfo == typeof(byte) && val is byte vByte)
                {
                    var tempProp = new FreeProperty<byte>(vByte);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<byte>>(61);
                        builder.AddComponentParameter(62, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(63, "Value", vByte);
                        builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<byte>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(65, "ValueExpression", (Expression<Func<byte>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(byte?))
                {
                    var tempProp = new FreeProperty<byte?>(val as byte?);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<byte?>>(66);
                        builder.AddComponentParameter(67, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(68, "Value", val as byte?);
                        builder.AddComponentParameter(69, "ValueChanged", EventCallback.Factory.Create<byte?>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(70, "ValueExpression", (Expression<Func<byte?>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(short) && val is short vShort)
                {
                    var tempProp = new FreeProperty<short>(vShort);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<short>>(71);
                        builder.AddComponentParameter(72, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(73, "Value", vShort);
                        builder.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<short>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(75, "ValueExpression", (Expression<Func<short>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(short?))
                {
                    var tempProp = new FreeProperty<short?>(val as short?);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<short?>>(76);
                        builder.AddComponentParameter(77, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(78, "Value", val as short?);
                        builder.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<short?>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(80, "ValueExpression", (Expression<Func<short?>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(long) && val is long vLong)
                {
                    var tempProp = new FreeProperty<long>(vLong);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<long>>(81);
                        builder.AddComponentParameter(82, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(83, "Value", vLong);
                        builder.AddComponentParameter(84, "ValueChanged", EventCallback.Factory.Create<long>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(85, "ValueExpression", (Expression<Func<long>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(long?))
                {
                    var tempProp = new FreeProperty<long?>(val as long?);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<long?>>(86);
                        builder.AddComponentParameter(87, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(88, "Value", val as long?);
                        builder.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<long?>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(90, "ValueExpression", (Expression<Func<long?>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                // Int128 is handled like the other integer types, with the value passed to
                // DxMaskedInput as it stands.
                if (tInfo == typeof(Int128) && val is Int128 vInt128)
                {
                    var tempProp = new FreeProperty<Int128>(vInt128);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<Int128>>(91);
                        builder.AddComponentParameter(92, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(93, "Value", vInt128);
                        builder.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<Int128>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(95, "ValueExpression", (Expression<Func<Int128>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                if (tInfo == typeof(Int128?))
                {
                    var tempProp = new FreeProperty<Int128?>(val as Int128?);
                    return builder => {
                        builder.OpenComponent<DxMaskedInput<Int128?>>(96);
                        builder.AddComponentParameter(97, "Mask", editTemplate?.Format);
                        builder.AddComponentParameter(98, "Value", val as Int128?);
                        builder.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<Int128?>(this, val => prop.SetValue(context, val)));
                        builder.AddComponentParameter(100, "ValueExpression", (Expression<Func<Int128?>>)(() => tempProp.text));
                        builder.CloseComponent();
                    };
                }
                // Reached for every other property type, such as bool, enums or classes; the
                // caller then keeps the cell in display mode even when it is focused.
                return null;
            };
        }


        /// <summary>
        /// Content rendered inside the cascading value ahead of the grid; it is the place for
        /// components that register edit templates.
        /// </summary>
        [Parameter]
        public RenderFragment EditCellEditTemplate { get; set; }
        [Parameter]
        public RenderFragment EditCellDisplayTemplate { get; set; }
        /// <summary>
        /// Filled by the Add methods below and searched by field name on every cell render; when
        /// two entries share a field name, the first one added wins.
        /// </summary>
        List<GridColumnEditCellEdit> EditCellEditTemplates = new();
        List<GridColumnEditCellDisplay> EditCellDisplayTemplates = new();

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// The base tree is built first, and then the cell display template is assigned again on
        /// every pass, replacing any template set before.
        /// </summary>
        protected override void InternalBuildRenderTree(RenderTreeBuilder __builder)
        {
            base.InternalBuildRenderTree(__builder);

            // Runs per cell; the results depend on which templates are registered and which cell
            // is focused when the grid renders.
            DataColumnCellDisplayTemplate = (context) => builder => {
                string fieldName = context.DataColumn.FieldName;
                // A registered display template, if any, is a templated fragment invoked with the
                // data item rather than with the cell context.
                var cellDisplay = EditCellDisplayTemplates.FirstOrDefault(p => p.FieldName == fieldName)?.ChildContent;
                var editTemplate = EditCellEditTemplates.FirstOrDefault(p => p.FieldName == fieldName);
                // A registered edit template's ChildContent takes precedence; the reflection
                // editor is built only when no template exists or the template has no content. The
                // property is looked up on the item's runtime type, so derived types expose their
                // own properties.
                var editInput = editTemplate?.ChildContent ??
                                GetCellInput(context.DataItem.GetType().GetProperty(fieldName), editTemplate);
                // Editörü olmayan tipte (bool, enum...) hücre, odakta da değerini gösterir
                if (focusElement?.Key == fieldName && focusElement?.Value == context.DataItem && editInput?.Invoke(context.DataItem) is RenderFragment input)
                {
                    // The editor replaces the whole cell content, so the span and its focus
                    // handler are not rendered while this cell is being edited.
                    builder.AddContent(100, input);
                }
                else
                {
                    // Display mode: the span exists mainly to receive focus and switch the cell
                    // into edit mode.
                    builder.OpenElement(101, "span");
                    builder.AddAttribute(102, "class", "fs-6 ps-1");
                    // A tabindex of zero makes the span reachable by keyboard and lets it raise
                    // focus events at all, because a span is not focusable by default.
                    builder.AddAttribute(103, "tabindex", "0");
                    // The handler only records the field name and item; the cell switches to its
                    // editor on the next render, when the focus check above matches this pair.
                    builder.AddAttribute(104, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => { focusElement = new KeyValuePair<string, object>(fieldName, context.DataItem); }));
                    // A custom display template replaces the grid's formatted text entirely for
                    // this field.
                    if (cellDisplay != null)
                    {
                        builder.AddContent(105, cellDisplay(context.DataItem));
                    }
                    else
                    {
                        // Without a display template the grid's own DisplayText for the cell is
                        // shown.
                        builder.AddContent(106, context.DisplayText);
                    }
                    builder.CloseElement();
                }
            };
        }

        /// <summary>
        /// Registering the same template instance twice leaves the list unchanged; different
        /// instances with the same field name are both kept, and lookups use the first.
        /// </summary>
        public void AddEditCellEditTemplate(GridColumnEditCellEdit template)
        {
            if (!EditCellEditTemplates.Contains(template))
                EditCellEditTemplates.Add(template);
        }
        /// <summary>
        /// Same duplicate rule as for edit templates, applied to the display list.
        /// </summary>
        public void AddEditCellDisplayTemplate(GridColumnEditCellDisplay template)
        {
            if (!EditCellDisplayTemplates.Contains(template))
                EditCellDisplayTemplates.Add(template);
        }
        /// <summary>
        /// Adds to the bound collection only when Data implements IList; for any other data source
        /// the call does nothing.
        /// </summary>
        public void AddInData(object obj)
        {
            if (this.Data is IList list)
            {
                list.Add(obj);
            }
        }
        /// <summary>
        /// IList.Remove removes the first matching element, if any, and does nothing when Data is
        /// not an IList.
        /// </summary>
        public void RemoveInData(object obj)
        {
            if (this.Data is IList list)
                list.Remove(obj);
        }


        /// <summary>
        /// Filled in by Blazor's dependency injection when the component is created; each injected
        /// property keeps a setter so that injection can assign it.
        /// </summary>
        [Inject]
        IStringLocalizer<Resource> Localizer { get; set; }
        [Inject]
        PermissionManager permissionManager { get; set; }
        [Inject]
        NavigationManager Navigation { get; set; }
        [Inject]
        ShortcutManager ShortcutManager { get; set; }
        [Inject]
        LoadingManager LoadingManager { get; set; }

    }
}
