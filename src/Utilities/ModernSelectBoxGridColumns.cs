/*
 * Builds the column lists for select box grids: each method makes a GridColumnsBuilder, adds
 * read-only columns whose captions come from Get, passes a running index _i that counts 0, 1, 2 in
 * call order, and returns builder.Build(). Get resolves captions through
 * IStringLocalizer<Resource> from ServiceProvider, which the host must assign; before that,
 * captions fall back to the raw keys. Column order in each list follows the order of the calls, so
 * moving a line moves the column and shifts every later index.
 */
using Client.Components.General.Y_Grid;
using Client.Components.Resources;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Client.Components.Utilities {
    public static class ModernSelectBoxGridColumns {

        /// <summary>
        /// Static and shared by every caller; null until assigned, which makes Get return keys
        /// unchanged.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; } = null!;

        public static string Get(string key) {
            if (ServiceProvider == null)
                return key;

            // A new scope is created and disposed on every call, so Stok alone opens eight scopes.
            using var scope = ServiceProvider.CreateScope();
            var localizer = scope.ServiceProvider.GetRequiredService<IStringLocalizer<Resource>>();
            // The implicit conversion of LocalizedString gives its Value.
            return localizer[key];
        }

        /// <summary>
        /// Eight columns with indexes 0 to 7; the id column is marked Hidden.
        /// </summary>
        public static List<GridColumnConfig> Stok() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("stokid"), "id", _i++).Hidden().MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("stokkodu"), "kod", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("stokadi"), "adi", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("alternatifadi"), "a_aadi", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("birim"), "a_birim", _i++).MinWidth(100).Width("auto");
            builder.AddReadOnlyColumn(Get("depokalan"), "a_kalan", _i++).MinWidth(100).Width("auto");
            builder.AddReadOnlyColumn(Get("satisfiyati"), "a_sfiyat", _i++).MinWidth(120).Width("auto");
            builder.AddReadOnlyColumn(Get("alisfiyati"), "a_afiyat", _i++).MinWidth(120).Width("auto");
            

            return builder.Build();
        }
        /// <summary>
        /// Six columns with id marked Hidden; the unvan caption is localized first and then gets "
        /// 1" appended.
        /// </summary>
        public static List<GridColumnConfig> Cari() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("cariid"), "id", _i++).Hidden().MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("carikodu"), "cari_kod", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("cariadi"), "cari_adi", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("unvan") + " 1", "unvan1", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("ilgilikisi"), "ilgili", _i++).MinWidth(100).Width("auto");
            builder.AddReadOnlyColumn(Get("alternatifadi"), "alternatif_adi", _i++).MinWidth(100).Width("auto");
            

            return builder.Build();
        }
        /// <summary>
        /// Three columns; here the kod column is the hidden one, while Sube, Proje and the other
        /// code lists keep kod visible at index 0.
        /// </summary>
        public static List<GridColumnConfig> Ambar() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("depokodu"), "kod", _i++).Hidden().MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("depoadi"), "adi", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("depoturu"), "tip", _i++).MinWidth(150).Width("auto");

            return builder.Build();
        }
        /// <summary>
        /// Two columns, kod and adi, both visible.
        /// </summary>
        public static List<GridColumnConfig> Sube() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("subekodu"), "kod", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("subeadi"), "adi", _i++).MinWidth(150).Width("auto");

            return builder.Build();
        }
        /// <summary>
        /// Four columns bound to a_kod, a_adi, a_gsm and meslek, none marked Hidden.
        /// </summary>
        public static List<GridColumnConfig> Personel() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("kodu"), "a_kod", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("adi"), "a_adi", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("gsm"), "a_gsm", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("meslek"), "meslek", _i++).MinWidth(150).Width("auto");

            return builder.Build();
        }
        /// <summary>
        /// Two columns; the second binds aciklama where most lists bind adi.
        /// </summary>
        public static List<GridColumnConfig> Proje() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("kodu"), "kod", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("aciklama"), "aciklama", _i++).MinWidth(150).Width("auto");

            return builder.Build();
        }
        /// <summary>
        /// Five columns, all with MinWidth 60, unlike the 150 used for name columns in the other
        /// lists.
        /// </summary>
        public static List<GridColumnConfig> FiyatListesi() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("kodu"), "kod", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("adi"), "adi", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("sube"), "sube_adi", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("carikod"), "cari_kodu", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("cariad"), "cari_adi", _i++).MinWidth(60).Width("auto");

            return builder.Build();
        }
        /// <summary>
        /// Same two-column kod and adi layout as Doviz, OzelKod and TeklifDurum, with minimum
        /// widths 60 and 150.
        /// </summary>
        public static List<GridColumnConfig> FaturaTur() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("kodu"), "kod", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("adi"), "adi", _i++).MinWidth(150).Width("auto");
            

            return builder.Build();
        }
        /// <summary>
        /// Column for column the same as FaturaTur.
        /// </summary>
        public static List<GridColumnConfig> Doviz() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("kodu"), "kod", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("adi"), "adi", _i++).MinWidth(150).Width("auto");


            return builder.Build();
        }
        /// <summary>
        /// Twenty columns at indexes 0 to 19; ten are marked Hidden and ten are not: a_adi, a_tel,
        /// a_gsm, a_email, a_ilgili, a_unvan, a_ilcead, a_mahallead, a_ad and a_soyad.
        /// </summary>
        public static List<GridColumnConfig> CariAdres() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            // Hidden() is chained after Width in this list; a_sira takes index 0 but is marked
            // Hidden, so the first unhidden column is a_adi.
            builder.AddReadOnlyColumn(Get("adressira"), "a_sira", _i++).MinWidth(60).Width("auto").Hidden();
            builder.AddReadOnlyColumn(Get("adrestanimi"), "a_adi", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("telefon"), "a_tel", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("fax"), "a_fax", _i++).MinWidth(150).Width("auto").Hidden();
            builder.AddReadOnlyColumn(Get("gsm"), "a_gsm", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("postakodu"), "a_pkod", _i++).MinWidth(150).Width("auto").Hidden();
            builder.AddReadOnlyColumn(Get("eposta"), "a_email", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("vergidairesi"), "a_vdaire", _i++).MinWidth(150).Width("auto").Hidden();
            builder.AddReadOnlyColumn(Get("tanim"), "a_tanim", _i++).MinWidth(150).Width("auto").Hidden();
            builder.AddReadOnlyColumn(Get("ilgili"), "a_ilgili", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("unvan"), "a_unvan", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("cadde"), "a_cadde", _i++).MinWidth(150).Width("auto").Hidden();
            builder.AddReadOnlyColumn(Get("kapino"), "a_kapino", _i++).MinWidth(150).Width("auto").Hidden();
            builder.AddReadOnlyColumn(Get("il"), "a_sehirad", _i++).MinWidth(150).Width("auto").Hidden();
            builder.AddReadOnlyColumn(Get("ilceadi"), "a_ilcead", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("mahalle"), "a_mahallead", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("ad"), "a_ad", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("soyad"), "a_soyad", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("adrestur"), "a_adrestur", _i++).MinWidth(150).Width("auto").Hidden();
            builder.AddReadOnlyColumn(Get("tcvkn"), "a_tckn", _i++).MinWidth(150).Width("auto").Hidden();


            return builder.Build();
        }
        /// <summary>
        /// Two-column kod and adi list, the same as TeklifDurum.
        /// </summary>
        public static List<GridColumnConfig> OzelKod() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("kodu"), "kod", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("adi"), "adi", _i++).MinWidth(150).Width("auto");


            return builder.Build();
        }
        /// <summary>
        /// Matches OzelKod column for column.
        /// </summary>
        public static List<GridColumnConfig> TeklifDurum() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("kodu"), "kod", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("adi"), "adi", _i++).MinWidth(150).Width("auto");


            return builder.Build();
        }
        /// <summary>
        /// Four columns: kod, adi, bakiye and bakiye_tur, at indexes 0 to 3.
        /// </summary>
        public static List<GridColumnConfig> Kasa() {

            GridColumnsBuilder builder = new();
            var _i = 0;

            builder.AddReadOnlyColumn(Get("kodu"), "kod", _i++).MinWidth(60).Width("auto");
            builder.AddReadOnlyColumn(Get("adi"), "adi", _i++).MinWidth(150).Width("auto");
            builder.AddReadOnlyColumn(Get("bakiye"), "bakiye", _i++).MinWidth(150).Width("auto");
            // The caption key bturu differs from the field name bakiye_tur, so the localization
            // resource needs an entry under bturu.
            builder.AddReadOnlyColumn(Get("bturu"), "bakiye_tur", _i++).MinWidth(150).Width("auto");


            return builder.Build();
        }
    }
}
