/*
 * Tracks the barcodes handled during one scanning session and what each one means for the user's
 * medicine list. Scan turns FMD codes into a plain barcode, returns a cached result for a repeat,
 * and otherwise classifies the barcode by looking it up in the barcode table and the user's saved
 * products. Replace, both Add overloads and Ignore only change results for barcodes already passed
 * through Scan, and return null or do nothing for others. Only the Add overloads put a barcode
 * into the added set, which drives ScannerSubTitle and ShouldShowCancelButton, and only they raise
 * TextChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.MedicineDB;

namespace SelmeTia.Controllers
{
    public class MedicineScannerController
    {
        public event Action TextChanged;

        /// <summary>
        /// Example: after three distinct barcodes are added, the subtitle is NrOfMedicinesAdded
        /// formatted with 3; before any Add it is null.
        /// </summary>
        public string ScannerTitle => MedicineScanResources.ScanToAdd;
        int _nrOfBarcodesScanned => _barcodesScanned.Count;
        public string ScannerSubTitle => _nrOfBarcodesScanned == 0 ? null : string.Format(MedicineScanResources.NrOfMedicinesAdded, _nrOfBarcodesScanned);
        /// <summary>
        /// Cancel is offered only until the first barcode is confirmed through Add or Replace.
        /// </summary>
        public bool ShouldShowCancelButton => _nrOfBarcodesScanned == 0;

        /// <summary>
        /// Barcodes confirmed through Add. Scan alone never puts a barcode here, so the counters
        /// above count additions, not scans.
        /// </summary>
        HashSet<string> _barcodesScanned = new HashSet<string>();

        /// <summary>
        /// Counts only repeat scans per normalized barcode. The first scan leaves no entry, and the
        /// second scan stores 1.
        /// </summary>
        public Dictionary<string, int> Rescans = new Dictionary<string, int>();
        /// <summary>
        /// Cache of scan results keyed by the normalized barcode, so an FMD code and its plain form
        /// share one entry.
        /// </summary>
        readonly Dictionary<string, MedicineScanResult> _scannedResults = new Dictionary<string, MedicineScanResult>();

        public MedicineScannerController()
        {
        }

        public MedicineScanResult Scan(string barcode, BarcodeType barcodeType = BarcodeType.Standard)
        {
            if (barcodeType == BarcodeType.FMD) //Convert FMD
            {
                // Takes the 14 characters after the first "01" and drops leading zeros, e.g.
                // "0108712345678906…" gives start 2, "08712345678906", then "8712345678906". At
                // least 14 characters must follow the marker, or Substring throws.
                int nineDigitsPosition = barcode.IndexOf("01") + "01".Length;
                barcode = barcode.Substring(nineDigitsPosition, 14);
                barcode = barcode.TrimStart('0');
            }

            // Repeats return the first result unchanged and skip the database lookups.
            if (_scannedResults.ContainsKey(barcode))
            {
                if (!Rescans.ContainsKey(barcode))
                {
                    Rescans[barcode] = 0;
                }
                Rescans[barcode]++;
                return _scannedResults[barcode];
            }

            var existingBarcode = Barcode.GetByBarcode(barcode);
            MedicineScanResult result;
            // The barcode is not in the barcode table, so the user's own medicines are searched by
            // Ean. A match gives Existing, otherwise Unknown, and the new Barcode object carries
            // only the barcode string.
            if (existingBarcode == null)
            {
                var userProduct = UserProduct.Query("select * from UserMedicine WHERE Ean = ?", barcode).FirstOrDefault();
                var type = userProduct != null ? MedicineScanResultType.Existing : MedicineScanResultType.Unknown;
                result = new MedicineScanResult
                {
                    Barcode = new Barcode() { barcode = barcode },
                    Type = type,
                    ArticleTitle = (userProduct?.Title),
                    ArticleSubTitle = (userProduct?.SubTitle),
                };
            }
            else
            {
                Product product = existingBarcode.Article.Product;
                MedicineScanResultType type;
                // The checks run in priority order: already saved by the user wins over a similar
                // saved product, which wins over plainly new.
                if (product.UserProduct != null)
                {
                    type = MedicineScanResultType.Existing;
                }
                else if (HasSimilarArticles(product.guid, existingBarcode.Article.guid))
                {
                    type = MedicineScanResultType.Replacable;
                }
                else
                {
                    type = MedicineScanResultType.New;
                }

                // The subtitle joins subtitle and strength, e.g. "10 tablets" and "5 mg" give "10
                // tablets, 5 mg". A missing strength leaves a trailing ", ".
                result = new MedicineScanResult
                {
                    Barcode = existingBarcode,
                    Type = type,
                    ArticleTitle = (product?.Title),
                    ArticleSubTitle = (product?.SubTitle + ", " + product?.Medicine?.Strength),
                };
            }
            // Adding cannot hit a duplicate key, because the ContainsKey branch above has already
            // returned for a cached barcode.
            _scannedResults.Add(barcode, result);
            return result;
        }

        public MedicineScanResult? Replace(UserProduct productToBeReplace, string barcodeNewProduct)
        {
            // An Own product has only its Ean entry dropped. Other products lose every cached
            // barcode of their article, from both the cache and the added set.
            if (productToBeReplace.Type == UserProductType.Own)
            {
                if (_scannedResults.ContainsKey(productToBeReplace.Ean))
                {
                    _scannedResults.Remove(productToBeReplace.Ean);
                }
            }
            else //UserProductType.Found
            {
                //Find al barcodes linked to Article linked to product which needs to be replaced, and remove them from the scannedResults
                //Find Article linked to UserProduct which needs to be replaced
                Article article = productToBeReplace.Article;

                if (article != null) //article could be null if we have unknown medicines saved in our database which were removed from the backendDB
                {
                    //Remove all barcodes linked to Article
                    List<string> barcodesLinkedToArticle = _scannedResults.Where(result => article.Barcodes.Any(b => b.barcode == result.Key)).Select(result => result.Key).ToList();
                    foreach (string barcode in barcodesLinkedToArticle)
                    {
                        if (_scannedResults.ContainsKey(barcode))
                        {
                            _scannedResults.Remove(barcode);
                            _barcodesScanned.Remove(barcode);
                        }
                    }
                }
            }

            // The new barcode must already have been scanned, otherwise Add returns null and the
            // removals above still stand.
            return Add(barcodeNewProduct);
        }

        public MedicineScanResult? Add(ILocalUserProduct userProduct, Barcode barcode)
        {
            // Requires a prior Scan of this barcode.
            if (!_scannedResults.ContainsKey(barcode.barcode))
                return null; // Cannot replace, because the reason of replacing is called for an item that was not found before

            var newResult = new MedicineScanResult
            {
                Type = MedicineScanResultType.Existing,
                ArticleTitle = userProduct.Title,
                ArticleSubTitle = userProduct.SubTitle,
                Barcode = barcode
            };

            // Overwrites the cached result, so a later repeat Scan returns this Existing result.
            _scannedResults[barcode.barcode] = newResult;
            // HashSet.Add ignores duplicates, so adding the same barcode twice keeps the count
            // unchanged.
            _barcodesScanned.Add(barcode.barcode);
            TextChanged?.Invoke();
            return newResult;
        }

        public MedicineScanResult? Add(string barcode)
        {
            if (!_scannedResults.ContainsKey(barcode))
                return null; // Cannot replace, because the reason of replacing is called for an item that was not found before

            var previousResult = _scannedResults[barcode];
            // Reuses the scanned titles and only switches the type to Existing.
            previousResult.Type = MedicineScanResultType.Existing;
            _scannedResults[barcode] = previousResult;
            _barcodesScanned.Add(barcode);
            TextChanged?.Invoke();
            return previousResult;
        }

        public void Ignore(string barcode)
        {
            if (!_scannedResults.ContainsKey(barcode))
                return; // Cannot ignore, because the reason of ignoring is called for an item that was not found before
            var previousResult = _scannedResults[barcode];

            // Leaves the added set untouched and raises no TextChanged, so the subtitle count does
            // not change.
            previousResult.Type = MedicineScanResultType.Ignore;
            _scannedResults[barcode] = previousResult;
        }

        private bool HasSimilarArticles(String productGuid, String articleGuid)
        {
            // Skips Own products and products without a medicine product list. It returns true
            // when any product of the same medicine has the scanned product's guid, or when one of
            // their articles has the scanned article's guid. The cost grows with user products ×
            // sibling products × articles.
            foreach (var userProduct in UserProduct.GetAll())
            {
                if (userProduct.Type == UserProductType.Own)
                    continue;
                if (userProduct.Product?.Medicine?.Products == null)
                    continue;
                foreach (var siblingProduct in userProduct.Product.Medicine.Products)
                {
                    if (siblingProduct.guid == productGuid)
                        return true;
                    if (articleGuid != null)
                    {
                        foreach (var siblingArticle in siblingProduct.Articles)
                        {
                            if (siblingArticle.guid == articleGuid)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        public void StopScanning()
        {
        }
    }
}
