/*
 * Two plain property bags with no behaviour. FaturaGridConfig carries the settings a grid is built
 * from, with defaults applied at construction. FaturaGridTotals carries summed amounts. Nothing
 * here computes, validates or cross-checks values, so any consistency between related fields, such
 * as DovizId, DovizAdi and DovizKur, must be kept by whoever sets them.
 */
using System;

namespace Client.Components.General.Y_Grid
{
    public class FaturaGridConfig
    {
        /// <summary>
        /// The id is a fixed default, so two instances left at the default share the same id.
        /// GridConfig, by contrast, generates a unique id for each instance.
        /// </summary>
        public string Id { get; set; } = "fatura-grid";
        public string Height { get; set; } = "45vh";

        // Fatura bilgileri
        public int FaturaTur { get; set; } = 0;
        public int FaturaId { get; set; }
        public bool IsReadOnly { get; set; } = false;
        public bool IsYurtdisi { get; set; } = false;
        /// <summary>
        /// Defaults to 1 rather than 0, so an amount multiplied by an unset rate stays unchanged.
        /// </summary>
        public double DovizKur { get; set; } = 1;
        public int DovizId { get; set; }
        public string DovizAdi { get; set; } = "TRY";
        public int CariId { get; set; }
        public string CariKod { get; set; }
        public double CariIskontoOran { get; set; }
        public int DepoId { get; set; }
        public string DepoAdi { get; set; }
        public int SubeId { get; set; }
        public int FiyatListesiId { get; set; }
        public int PersonelId { get; set; }
        public string PersonelAdi { get; set; }
        public DateTime? IslemTarihi { get; set; }
        /// <summary>
        /// Held as a string with default "1", unlike the int DovizId, so comparisons with integer
        /// ids need a conversion.
        /// </summary>
        public string FaturaParaBirimi { get; set; } = "1";
        /// <summary>
        /// Decimal places for unit price and for amount, each defaulting to 2. No range is enforced
        /// here, so a negative value is accepted as is.
        /// </summary>
        public int BirimFiyatBasamak { get; set; } = 2;
        public int TutarBasamak { get; set; } = 2;

        // Grid ayarları
        public bool ShowSelectionColumn { get; set; } = true;
        public bool ShowCommandColumn { get; set; } = true;
        public bool EnableVirtualScrolling { get; set; } = true;
        public bool AllowSelectRowByClick { get; set; } = true;
        public bool ShowContextMenu { get; set; } = true;

        // Görünürlük ayarları
        public bool ShowKdvliFiyatColumn { get; set; } = true;
        public bool ShowOtvColumns { get; set; } = false;
        public bool ShowOivColumns { get; set; } = false;
        public bool ShowTevkifatColumns { get; set; } = false;
        public bool ShowPersonelColumn { get; set; } = false;
        public bool ShowProjeColumn { get; set; } = false;
        public bool ShowDovizColumns { get; set; } = true;
        public bool ShowAciklamaColumn { get; set; } = true;
        /// <summary>
        /// An integer selector defaulting to 0; the meaning of each value is not defined in this
        /// class.
        /// </summary>
        public int SatirAciklamaKaynagi { get; set; } = 0;
    }

    /// <summary>
    /// Every total starts at 0 and is plain double storage. No field is derived from the others
    /// here, so GenelToplam is not recomputed when a component total changes.
    /// </summary>
    public class FaturaGridTotals
    {
        public double Toplam { get; set; }
        public double IskontoToplam { get; set; }
        public double GenelIskontoToplam { get; set; }
        public double AraToplam { get; set; }
        public double KdvToplam { get; set; }
        public double OtvToplam { get; set; }
        public double OivToplam { get; set; }
        public double TevkifatToplam { get; set; }
        public double GenelToplam { get; set; }
        public double DovizToplam { get; set; }
        public double KdvYuvarlamaFarki { get; set; }
    }
}
