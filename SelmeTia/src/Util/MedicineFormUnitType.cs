/*
 * Holds a fixed table of medicine forms, each with its singular and plural unit, action text, two
 * flags, abbreviation and increment step, and looks entries up by their Form text. Lookups are
 * exact, case-sensitive matches through FirstOrDefault. Because the type is a struct, a miss
 * returns a default value with null strings, false flags and zero increment rather than null.
 * OldFormToNewType maps older form names onto entries of the same table, and Description formats
 * an entry for display.
 */
using System;
using System.Linq;

namespace SelmeTia.Util
{
	public struct MedicineFormUnitType
	{
		/// <summary>
		/// Key for every lookup in this type; it is compared with ==, so case must match exactly,
		/// as with "IUD".
		/// </summary>
		public string Form;
		public string UnitSingle;
		public string UnitPlural;
		public string Action;
		/// <summary>
		/// Countable and Stockable vary independently: aerosol is countable but not stockable,
		/// while IUD and tampon are stockable but not countable.
		/// </summary>
		public bool Countable;
		public bool Stockable;
		public string Abbreviation;
		/// <summary>
		/// Step size stored per form: 1 for most counted forms, 0.25 for tablet-like forms, 0.1 for
		/// ml-based forms, and 0 only for forms with empty units, though gel and zalf have empty
		/// units and still use 1.
		/// </summary>
		public double IncrementAmount;

		public MedicineFormUnitType(string form, string unitSingle, string unitPlural, string action, bool countable,
			bool stockable, string abbreviation, double incrementAmount)
		{
			Form = form;
			UnitSingle = unitSingle;
			UnitPlural = unitPlural;
			Action = action;
			Countable = countable;
			Stockable = stockable;
			Abbreviation = abbreviation;
			IncrementAmount = incrementAmount;
		}

		/// <summary>
		/// Each Form value appears once, so a lookup by Form matches at most one entry.
		/// </summary>
		public static readonly MedicineFormUnitType[] AllPossibleFormUnitTypes = new[]
		{
			//Determines the form of the Medication
			//Forms can be a tablet, a capsule, or a number of other options. 
			//Each of these forms has different ‘units’, but in general there is a single unit, and a plural one (Ex. A pill and pills)
		    new MedicineFormUnitType(form: "aerosol", unitSingle: "puff", unitPlural: "puffs", action: "Innemen", countable: true, stockable: false, abbreviation: "st", incrementAmount: 1),
			new MedicineFormUnitType("bruistablet", "bruistablet", "bruistabletten", "Innemen", true,true , "st", 0.25),
			new MedicineFormUnitType("capsule", "capsule", "capsules", "Innemen", true,true , "st", 1),
			new MedicineFormUnitType("concentraat", "ml", "ml", "Innemen", true,false , "ml", 0.1),
			new MedicineFormUnitType("creme", "", "", "Aanbrengen", false,false , "", 0),
			new MedicineFormUnitType("dragee", "dragee", "dragees", "Innemen", true,true , "st", 1),
			new MedicineFormUnitType("drank", "ml", "ml", "Innemen", true,true , "ml", 0.1),
			new MedicineFormUnitType("druppel", "druppel", "druppels", "Innemen", true,false , "st", 1),
			new MedicineFormUnitType("emulsie", "ml", "ml", "Innemen", true,false , "ml", 0.1),
			new MedicineFormUnitType("gaas", "stuk", "stuks", "Aanbrengen", true,true , "st", 1),
			new MedicineFormUnitType("gas", "puff", "puffs", "Innemen", false,false , "st", 1),
			new MedicineFormUnitType("gel", "", "", "Aanbrengen", false,false , "st", 1),
			new MedicineFormUnitType("granulaat", "zakje", "zakjes", "Innemen", true,true , "st", 1),
			new MedicineFormUnitType("inhalatie", "puff", "puffs", "Innemen", true,false , "st", 1),
			new MedicineFormUnitType("injectie", "eenheid", "eenheden", "Injecteren", true,true , "st", 1),
			new MedicineFormUnitType("injectievloeistof", "ml", "ml", "Injecteren", true,true , "ml", 0.1),
			new MedicineFormUnitType("IUD", "stuk", "stuks", "Inbrengen", false,true , "st", 1),
			new MedicineFormUnitType("kauwgom", "kauwgom", "kauwgommen", "Innemen", true,true , "st", 1),
			new MedicineFormUnitType("klysma", "klysma", "klysmas", "Inbrengen", true,true , "st", 1),
			new MedicineFormUnitType("lyophilisaat", "tablet", "tabletten", "Innemen", true,true , "st", 0.25),
			new MedicineFormUnitType("oogdruppel", "oogdruppel", "oogdruppels", "Innemen", true,false , "st", 1),
			new MedicineFormUnitType("oogzalf", "", "", "Aanbrengen", false,false , "", 0),
			new MedicineFormUnitType("oplosmiddel", "ml", "ml", "Innemen", true,true , "ml", 0.1),
			new MedicineFormUnitType("oplossing", "ml", "ml", "Innemen", true,false , "ml", 0.1),
			new MedicineFormUnitType("ovule", "ovule", "ovules", "Innemen", true,true , "st", 1),
			new MedicineFormUnitType("pasta", "", "", "Aanbrengen", false,false , "", 0),
			new MedicineFormUnitType("pleister", "pleister", "pleisters", "Aanbrengen", true,true , "st", 1),
			new MedicineFormUnitType("poeder", "sachet", "sachets", "", false,false , "st", 1),
			new MedicineFormUnitType("schuim", "", "", "Aanbrengen", false,false , "", 0),
			new MedicineFormUnitType("shampoo", "", "", "Aanbrengen", false,false , "", 0),
			new MedicineFormUnitType("spoeling", "ml", "ml", "", true,true , "ml", 0.1),
			new MedicineFormUnitType("spray", "spray", "sprays", "Innemen", true,false , "st", 1),
			new MedicineFormUnitType("stift", "", "", "Aanbrengen", false,false , "", 0),
			new MedicineFormUnitType("strooipoeder", "", "", "Innemen", false,false , "", 0),
			new MedicineFormUnitType("stuk", "stuk", "stuks", "Innemen", true,true , "st", 1),
			new MedicineFormUnitType("suspensie", "ml", "ml", "Innemen", true,false , "ml", 0.1),
			new MedicineFormUnitType("tablet", "tablet", "tabletten", "Innemen", true,true , "st", 0.25),
			new MedicineFormUnitType("tampon", "tampon", "tampons", "Inbrengen", false,true , "st", 1),
			new MedicineFormUnitType("verband", "verband", "verbanden", "Aanbrengen", true,true , "st", 1),
			new MedicineFormUnitType("vloeistof", "ml", "ml", "Innemen", true,false , "ml", 0.1),
			new MedicineFormUnitType("wassing", "", "", "", false,false , "", 0),
			new MedicineFormUnitType("wat", "wat", "watten", "Aanbrengen", true,true , "st", 1),
			new MedicineFormUnitType("zalf", "", "", "Aanbrengen", false,false , "st", 1),
			new MedicineFormUnitType("zetpil", "zetpil", "zetpillen", "Inbrengen", true,true , "st", 1),
			new MedicineFormUnitType("zuigtablet", "zuigtablet", "zuigtabletten", "Innemen", true,true , "st", 0.25)
		};

		/// <summary>
		/// Must stay declared below AllPossibleFormUnitTypes: static field initializers run in
		/// textual order, and if this array were moved above, it would query a null array and throw
		/// when the type initializes.
		/// </summary>
		public static readonly MedicineFormUnitType[] PopularFormUnitTypes = new[]
		{
			AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "tablet"),
			AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "capsule"),
			AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "inhalatie"),
			AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "injectie"),
			AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "druppel"),
			AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "creme"),
		};

		/// <summary>
		/// For example, "tablet" returns the tablet entry, while "Tablet" or null returns the
		/// default struct, whose Form is null.
		/// </summary>
		public static MedicineFormUnitType WithForm(string userProductForm)
		{
			return AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == userProductForm);
		}

		/// <summary>
		/// The input is lowercased with the current culture and tested against the checks in order,
		/// so the first match wins. A null input throws NullReferenceException. Anything unmatched
		/// falls back to the stuk entry.
		/// </summary>
		public static MedicineFormUnitType OldFormToNewType(string oldForm)
		{
		    oldForm = oldForm.ToLower();

		    // These five resource strings are compared as stored, so they only match when they are
		    // already lowercase; the FTU and ML strings below are lowercased first.
		    if (oldForm == AppResources.ProductInjectionLower)
		        return AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "injectie");
		    if (oldForm == AppResources.ProductPieces)
		        return AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "stuk");
		    if (oldForm == AppResources.ProductDropletLower)
		        return AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "druppel");
		    if (oldForm == AppResources.ProductInhalationLower)
		        return AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "inhalatie");
		    if (oldForm == AppResources.ProductOintmentLower)
		        return AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "zalf");
		    if (oldForm == AppResources.ProductFTU.ToLower())
		        return AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "creme");
		    if (oldForm == AppResources.ProductMLLower.ToLower())
		        return AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "vloeistof");
		    // A literal rather than a resource value, so after lowercasing it matches "tabletten"
		    // in any casing.
		    if (oldForm == "tabletten")
		        return AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "tablet");

			return AllPossibleFormUnitTypes.FirstOrDefault(f => f.Form == "stuk");
		}

		/// <summary>
		/// The tablet entry gives "tablet (tabletten)", the creme entry with its empty unit gives
		/// just "creme", and a default struct returns null.
		/// </summary>
		public string Description()
		{
			if (!string.IsNullOrWhiteSpace(UnitPlural))
			{
				return Form + " (" + UnitPlural + ")";
			}
			return Form;
		}
	}
}
