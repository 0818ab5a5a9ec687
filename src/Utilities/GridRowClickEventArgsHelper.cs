/*
 * Creates DevExpress GridRowClickEventArgs, whose matching constructor is not public, by finding
 * that constructor once through reflection and invoking it on each Create call.
 */
using DevExpress.Blazor;

namespace Client.Components.Utilities {
    using System;
    using System.Reflection;
    using System.Reflection.Emit;
    
    public static class GridRowClickEventArgsHelper {
        private static readonly ConstructorInfo _ctor;

        static GridRowClickEventArgsHelper() {
            _ctor = typeof(GridRowClickEventArgs).GetConstructor(
                BindingFlags.Instance | BindingFlags.NonPublic,
                null,
                new[] { typeof(IGrid), typeof(int), typeof(IGridColumn), typeof(bool), typeof(bool), typeof(InputDevice) },
                null
            )!;

            // If the six-parameter signature is absent, the static constructor throws, and every
            // later use of the class fails with TypeInitializationException.
            if (_ctor == null)
                throw new InvalidOperationException("GridRowClickEventArgs constructor'ı bulunamadı. DevExpress versiyonu değişmiş olabilir!");
        }

        public static GridRowClickEventArgs Create(
            IGrid grid,
            int visibleIndex,
            IGridColumn column,
            bool shiftKey,
            bool ctrlKey,
            InputDevice inputDevice) {
            // Arguments must stay in the order of the type array in the static constructor.
            return (GridRowClickEventArgs)_ctor.Invoke(new object[] { grid, visibleIndex, column, shiftKey, ctrlKey, inputDevice });
        }
    }

}
