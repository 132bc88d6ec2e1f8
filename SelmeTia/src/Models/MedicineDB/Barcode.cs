/*
 * Maps a barcode string to its article, loading that Article lazily by articleGuid and caching it.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using SQLite;

namespace SelmeTia.Models.MedicineDB
{
    public class Barcode : Base<Barcode>
    {
        private Article _article;

        [PrimaryKey]
        public string barcode { get; set; }

        [Indexed]
        public string articleGuid { get; set; }

        [Ignore]
        [JsonIgnore]
        public Article Article => _article ?? (_article = Article.Get(articleGuid));

        public static Barcode GetByBarcode(string barcode)
        {
            // Matches the code as given or left-padded with zeros to 13 characters, so a
            // 12-character code also finds a stored one with a leading zero; longer codes are left
            // unchanged.
            var padded = barcode.PadLeft(13, '0');
            return db.Table<Barcode>().FirstOrDefault(m => m.barcode == barcode || m.barcode == padded);
        }
    }
}
