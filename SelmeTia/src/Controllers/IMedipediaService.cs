/*
 * Declares the medicine search service contract and its callback interface, along with the enums
 * and struct that describe schedules, barcodes and scan outcomes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Models.MedicineDB;
using System.Linq.Expressions;

namespace SelmeTia.Controllers
{
    public enum ScheduleType
    {
        Medicines,
        Other,
        All
    }

    public enum BarcodeType
    {
        Standard,
        FMD,
        /// <summary>
        /// Normal and GS1 alias Standard and FMD, so each pair is one value and parsing either name
        /// gives the same result.
        /// </summary>
        Normal = Standard,
        GS1 = FMD,
    }

    public interface IMedipediaService
    {
        List<IGrouping<string, Product>> GroupedFilteredMedicines
        {
            get;
        }

        List<IGrouping<string, Product>> FilteredMedicineList
        {
            get;
        }


        void Filter(string byName);

        event Action MedicinesUpdated;

        IMedipediaServiceDelegate Delegate
        {
            get;
            set;
        }
    }

    public interface IMedipediaServiceDelegate
    {
        void SearchResultsUpdated();
    }

    public enum MedicineScanResultType
    {
        New,
        Existing,
        Replacable,
        Unknown,
        Ignore,
        /// <summary>
        /// Barcode, SimilarBarcode and AlreadyScanned alias New, Replacable and Existing. An unset
        /// MedicineScanResult therefore has Type New, value 0.
        /// </summary>
        Barcode = New,
        SimilarBarcode = Replacable,
        AlreadyScanned = Existing
    }

    public struct MedicineScanResult
    {
        public Barcode Barcode;
        public MedicineScanResultType Type;

        public string ArticleTitle;
        public string ArticleSubTitle;
    }
}
