/*
 * Provides shared lookup tables, display formats and default setting values for the client.
 * Date-range presets are built fresh on each call from the local current date. Everything else is
 * fixed at type load: int- or short-keyed dictionaries that map codes to display labels,
 * status-code arrays, and format and default strings. Because the dictionaries and arrays are
 * static readonly, the fields cannot be reassigned, but their contents can still be changed by any
 * caller.
 */
using Client.Components.General;
using Client.Components.Utilities;

namespace Client.Utilities
{
    public static class Constants
    {
        /// <summary>
        /// Returns a new dictionary on each call. Keys 1 to 15 are presets and -1 is a custom
        /// range. Every bound is a midnight value, because everything derives from
        /// DateTime.Now.Date or from year, month and day constructors.
        /// </summary>
        public static Dictionary<int, Tuple<string, DateTime, DateTime>> GetDateSelectionDates()
        {
            var now = DateTime.Now.Date;

            // Month-relative ranges start from the first of the current month, so in March key 8
            // spans February 1 to February 28 or 29, and key 9 spans January 1 to January 31. Key
            // 5 on the 15th of a month runs from the 8th to the 15th. Quarters and years use fixed
            // calendar days of the current year.
            return new Dictionary<int, Tuple<string, DateTime, DateTime>>()
            {
                { 1, Tuple.Create("Bugün", now, now) },
                { 2, Tuple.Create("Dün", now.AddDays(-1), now.AddDays(-1)) },
                { 3, Tuple.Create("Önceki Gün", now.AddDays(-2), now.AddDays(-2)) },
                { 4, Tuple.Create("Bu Hafta", now.StartOfWeek(DayOfWeek.Monday), now.EndOfWeek(DayOfWeek.Monday)) },
                { 5, Tuple.Create("Son 7 Gün", now.AddDays(-7), now) },
                { 6, Tuple.Create("Son 30 Gün", now.AddDays(-30), now) },
                { 7, Tuple.Create("Bu Ay", new DateTime(now.Year, now.Month, 1), new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month))) },
                { 8, Tuple.Create("Geçen Ay", new DateTime(now.Year, now.Month, 1).AddMonths(-1), new DateTime(now.Year, now.Month, 1).AddDays(-1)) },
                { 9, Tuple.Create("Önceki Ay", new DateTime(now.Year, now.Month, 1).AddMonths(-2), new DateTime(now.Year, now.Month, 1).AddMonths(-1).AddDays(-1)) },
                { 10, Tuple.Create("Birinci Çeyrek", new DateTime(now.Year, 1, 1), new DateTime(now.Year, 3, 31)) },
                { 11, Tuple.Create("İkinci Çeyrek", new DateTime(now.Year, 4, 1), new DateTime(now.Year, 6, 30)) },
                { 12, Tuple.Create("Üçüncü Çeyrek", new DateTime(now.Year, 7, 1), new DateTime(now.Year, 9, 30)) },
                { 13, Tuple.Create("Dördüncü Çeyrek", new DateTime(now.Year, 10, 1), new DateTime(now.Year, 12, 31)) },
                { 14, Tuple.Create("Bu Yıl", new DateTime(now.Year, 1, 1), new DateTime(now.Year, 12, 31)) },
                { 15, Tuple.Create("Geçen Yıl", new DateTime(now.Year, 1, 1).AddYears(-1), new DateTime(now.Year, 12, 31).AddYears(-1)) },
                { -1, Tuple.Create("Özel", now, now.AddDays(1)) }
            };
        }

        /// <summary>
        /// Gives the same key, label and day as entry 1 of GetDateSelectionDates, built from
        /// separate year, month and day parts so that both bounds are midnight.
        /// </summary>
        public static KeyValuePair<int, Tuple<string, DateTime, DateTime>> GetDefaultSelectedDate()
        {
            return new KeyValuePair<int, Tuple<string, DateTime, DateTime>>(1, Tuple.Create("Bugün", new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day), new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day)));
        }

        /// <summary>
        /// A one-element array intended for membership tests.
        /// </summary>
        public readonly static int[] EBelgeBasariliDurumKodList = new int[] { 1300 };
        /// <summary>
        /// A second group of status codes, kept apart from the array above so a code can be tested
        /// against each group separately.
        /// </summary>
        public readonly static int[] EBelgeBeklemeDurumKodList = new int[] { 1000, 1100, 1200, 1210, 1220, 14000, 10000 };
        /// <summary>
        /// Maps each key to that key plus one, so 0 gives 1 and 3 gives 4.
        /// </summary>
        public readonly static Dictionary<int, int> StokGrupList = new()
        {
            { 0, 1 },
            { 1, 2 },
            { 2, 3 },
            { 3, 4 }
        };

        /// <summary>
        /// Each label repeats its key in parentheses, so the code stays visible wherever only the
        /// label is shown.
        /// </summary>
        public readonly static Dictionary<int, string> FiyatPolitikasiList = new()
        {
            { 0, "(0) Kart Satış fiyatı" },
            { 1, "(1) Kart Alış fiyatı" },
            { 2, "(2) Son Satış Fiyatı" },
            { 3, "(3) Son Alış Fiyatı" },
            { 4, "(4) Bu Cariye Son Satış Fiyatı" },
            { 5, "(5) Bu Cariden Son Alış Fiyatı" },
            { 6, "(6) Ortalama Satış Fiyatı" },
            { 7, "(7) Ortalama Alış Fiyatı" },
            { 8, "(8) Krt.Sat.Fiy + FÇ%" },
            { 9, "(9) Krt.Al.Fiy  + FÇ%" },
            { 10, "(10) Son.Sat.Fiy + FÇ%" },
            { 11, "(11) Son.Al.Fiy  + FÇ%" },
            { 12, "(12) Son Satış Net Fiyat" },
            { 13, "(13) Son Alış Net Fiyat" },
            { 14, "(14) Bu Cariye Son Satış Net Fiyat" },
            { 15, "(15) Bu Cariden Son Alış Net Fiyat" },
            { 16, "(16) Özel Fiyat 1" },
            { 17, "(17) Özel Fiyat 2" },
            { 18, "(18) Özel Fiyat 3" },
            { 19, "(19) Özel Fiyat 4" },
            { 20, "(20) Özel Fiyat 5" },
            { 21, "(21) Özel Fiyat 6" },
            { 22, "(22) Ortalama Alış Birim Fiyat Kdvsiz" },
            { 23, "(23) Ortalama Satış Birim Fiyat Kdvsiz" },
            { 24, "(24) Ortalama Alış Birim Fiyat Kdvli" },
            { 25, "(25) Ortalama Satış Birim Fiyat Kdvli" },
            { 26, "(26) İnt. Satış Fiyatı Toptan" },
            { 27, "(27) İnt. Satış Fiyatı Perakende" },
        };

        public readonly static string PageCloseWarningMessage = "Yaptığınız değişiklikler kaydedilmeyecektir, sayfadan çıkmak istediğinize emin misiniz?";

        //GenelParametreler
        public const string ProductionFilterDefault = "Kullanımda";
        /// <summary>
        /// The label for key 1 equals ProductionFilterDefault, so the default is expressed as label
        /// text. Resolving it to a key means searching the values.
        /// </summary>
        public readonly static Dictionary<int, string> ProductionFilter = new Dictionary<int, string>
        {
            {1, "Kullanımda" },
            {0, "Kullanım Dışı" }
        };

        public const string PageIdName = "id";

        //Variables
        public const string DefaultDateFormat = "dd.MM.yyyy";
        /// <summary>
        /// "N2" renders two decimal places with culture-specific group separators, so 1234.5
        /// becomes "1,234.50" under the invariant culture.
        /// </summary>
        public const string DefaultFloatFormat = "N2";
        public const string DefaultDoubleFormat = "N2";
        public const string DefaultDecimalFormat = "N2";
        public const string DefaultMamulMiktarHaneFormat = "N2";
        public const string DefaultSarfMiktarHaneFormat = "N2";
        public const string DefaultKurusHaneFormat = "N2";
        /// <summary>
        /// "N4" keeps four decimals, so 1.23456 becomes "1.2346".
        /// </summary>
        public const string DefaultKurFormat = "N4";
        /// <summary>
        /// The same text as DefaultDateFormat. Day and month are padded to two digits and separated
        /// by dots, and HH in the time formats is a 24-hour clock.
        /// </summary>
        public const string DateFormat = "dd.MM.yyyy";
        public const string FullTimeFormat = "HH:mm:ss";
        public const string TimeFormat = "HH:mm";
        public const string DateTimeFormat = "dd.MM.yyyy HH:mm";


        /// <summary>
        /// Keys here start at 1, unlike FiyatPolitikasiList, which starts at 0.
        /// </summary>
        public readonly static Dictionary<int, string> MaliyetTurleri = new Dictionary<int, string>()
        {
            { 1  , "Manuel Maliyetlendirme"              },
            { 2  , "Tanımlı Satınalma Fiyatı"            },
            { 3  , "Tanımlı Satış Fiyatı"                },
            { 4  , "Ortalama Maliyeti"                   },
            { 5  , "Son Satınalma Maliyeti"              },
            { 6  , "Son Satış Maliyeti"                  },
            { 7  , "Son Satınalma Maliyeti (Net)"        },
            { 8  , "Son Satış Maliyeti (Net)"            },
            { 9  , "Reçete Maliyeti"                     }
        };
        /// <summary>
        /// Keys are short, so a lookup with an int variable needs an explicit cast, while constant
        /// literals convert implicitly.
        /// </summary>
        public readonly static Dictionary<short, string> PlanlanmaDurumlari = new()
        {
            {0, "Planlanıyor" },
            {1, "Planlandı" }
        };

        public readonly static Dictionary<short, string> SarfTurleri = new()
        {
            {1, "Malzeme" },
            {2, "Masraf" }
        };

        public readonly static Dictionary<short, string> MamulTurleri = new()
        {
            {1, "Mamul" },
            {2, "Ek Mamul" }
        };

        /// <summary>
        /// Defaults mix string and int types. Those held as strings must be compared as text, not
        /// as numbers.
        /// </summary>
        public const string DefaultSatisFaturasiBelgeNoKontrol = "Hayır";
        public const int DefaultMaliDonemKontrolu = 0;
        public const int DefaultFaturaStokMiktarKontrolu = 1;
        public const int DefaultSatisFaturasiBirimFiyat0Kontrolu = 1;
        public const string DefaultCariRiskLimitineCekSenetDahilMi = "Hayır";
        public const int DefaultFaturaSubeSecimi = 0;
        public const int DefaultSatisDipFiyatKontrolu = 0;
        public const string DefaultFaturaParaBirimi = "0";
        public const string DefaultKDVYuvarlamaFarki = "1";
        public const string DefaultFaturaSatirAciklamasi = "0";
        public const string DefaultSiparisParaBirimi = "0";
        public const string DefaultSiparisSatirAciklamasi = "0";
        public const string DefaultIrsaliyeParaBirimi = "N1";
        public const string DefaultIrsaliyeSatirAciklamasi = "0";
        public const string DefaultTeklifParaBirimi = "0";
        public const string DefaultTeklifSatirAciklamasi = "0";
        /// <summary>
        /// "N14" formats with fourteen decimal places.
        /// </summary>
        public const string DefaultBirimFiyatKurusHassasiyeti = "N14";
        public const int DefaultCekGirisBankaZorunlulugu = 0;
        public const int DefaultFaturaVadeTarihiHesaplamasi = 0;
        public const int DefaultERPAktarBelgeToplamKontrolu = 0;
        public const int DefaultStokKullaniciYetkiGrubu = 0;

        /// <summary>
        /// A CSS calc expression, meaning the viewport height minus 100 pixels, passed as a plain
        /// string.
        /// </summary>
        public const string DefaultGridHeight = "calc(100vh - 100px)";
    }
}
