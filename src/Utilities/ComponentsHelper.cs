/*
 * Holds optional delegates for getting and setting layouts, getting, adding, updating and deleting
 * filter lists, Excel import status and the current page type; the class only stores them and
 * calls none itself.
 */
using QUAVINEXModels.Models.Api;
using Client.Components.Interface;
using Client.Components.Models.Objects;
using Client.Components.Resources;
using Client.Components.Utilities;
using DevExpress.Blazor;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;

namespace Client.Components.Utilities {
    public class ComponentsHelper {

        /// <summary>
        /// Every property starts null, so callers must null-check before invoking.
        /// </summary>
        public Func<string, string, string>? GetLayout { get; set; }

        public Func<string, string, string, bool>? SetLayout { get; set; }

        public Func<string, string, List<FiltreModel>>? GetFilterList { get; set; }

        public Func<FiltreModel, int>? SetFilterList { get; set; }
        public Func<FiltreModel, bool>? UpdateFilterList { get; set; }
        public Func<FiltreModel, bool>? DeleteFilterList { get; set; }

        public Func<string, ExcelImportStatusModel>? ExcelImportStatus { get; set; }

        public Func<Type>? GetCurrentPage { get; set; } = null;
           

        
    }
   
}
