/*
 * Builds a PDF copy of the user's stored medical profile with iTextSharp and hands it to the
 * platform share sheet through Xamarin.Essentials. LoadData fills the protected fields from the
 * user database, and Generate reads only those fields. Generate then checks storage permissions,
 * opens a randomly numbered file in the app data directory, and writes a title block followed by
 * sections for personal info, illnesses, practitioners, allergies, lab values, diary and feeling
 * scores. Each section is a two-column label/value table from a private Create helper and has its
 * own try/catch, so a failing section becomes an italic error line while later sections are still
 * written. Open shares the file at the path that Generate stored, so it depends on Generate having
 * run first.
 */
using SelmeTia.Models;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.FeelingScore;
using SelmeTia.Models.UserDB.PersonalInfo;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Linq;

namespace SelmeTia.Util
{
    /// <summary>
    /// Holds one export run: LoadData fills the data fields, Generate turns them into a PDF at
    /// filePath, and Open shares that file. The fields are instance state shared across those three
    /// calls, so calls on one instance must run in that order.
    /// </summary>
    public class MedicalFileExporter
    {
        /// <summary>
        /// Set as a side effect of GenerateFilestream and read later by Open, so it holds only the
        /// path of the most recent export.
        /// </summary>
        protected string filePath;
        protected IEnumerable<TimeLineEntry> diaryEntries;
        /// <summary>
        /// Month-grouped copy of diaryEntries, where month header strings sit between the entries;
        /// built by CorrectDataSet in LoadData.
        /// </summary>
        protected IList<object> diaryEntriesPlusHeaders;
        protected PersonalInfo personalInfo;
        protected List<PersonalInfoPractitioner> practitioners;
        protected List<PersonalInfoAllergy> allergies;
        protected List<PersonalInfoIllness> illnesses;
        List<PersonalInfoLabResult> labEntries;
        List<FeelingScoreEntry> feelingScores;
        /// <summary>
        /// Never reset at the start of Generate, so a message set by an earlier failed call on the
        /// same instance is returned again by a later call.
        /// </summary>
        protected string errorMessage;
        /// <summary>
        /// Stream opened by GenerateFilestream; the PdfWriter in Generate writes into it, and
        /// doc.Close finishes the file.
        /// </summary>
        protected FileStream fs;

        /// <summary>
        /// Fonts are built once per instance and shared by every paragraph; the error and
        /// empty-section fonts use identical settings, so those two kinds of line look the same.
        /// </summary>
        Font headerFont = FontFactory.GetFont("Helvetica", 24f, Font.BOLD, BaseColor.Black);
        Font sectionHeaderFont = FontFactory.GetFont("Segoe UI", 18f, Font.BOLD, BaseColor.Black);
        Font subSectionHeaderFont = FontFactory.GetFont("Segoe UI", 12f, Font.BOLD, BaseColor.Black);
        Font errorLineFont = FontFactory.GetFont("Segoe UI", 12f, Font.ITALIC, BaseColor.Black);
        Font emptyLineFont = FontFactory.GetFont("Segoe UI", 12f, Font.ITALIC, BaseColor.Black);
        /// <summary>
        /// Small grey italic, used only for the closing disclaimer paragraph.
        /// </summary>
        Font footerFont = FontFactory.GetFont("Segoe UI", 8f, Font.ITALIC, BaseColor.Gray);

        public MedicalFileExporter()
        {

        }

        /// <summary>
        /// Generate PDF formatted export of medical file
        /// </summary>
        /// <returns>error message, or null if the file was generated</returns>
        public virtual async Task<string> Generate()
        {
            //check if permissions are given (android storage read/write)
            var permissionsAreGiven = await CheckPermissions();
            // CheckPermissions returns false only when a permission call throws, so a denied
            // request still lets the export continue.
            if(!permissionsAreGiven)
            {
                errorMessage = "Er ging iets mis! (permissions)";
                return errorMessage;
            }

            //generate filestream
            fs = GenerateFilestream();
            // GenerateFilestream returns null when creating the path or the file throws, so no
            // document is started.
            if(fs == null)
            {
                errorMessage = "Er ging iets mis! (getting filepath)";
                return errorMessage;
            }

            //check for filepath
            if(filePath != null && fs != null)
            {
                //create document
                Document doc = new Document();
                
                // Anything thrown outside the per-section try blocks (creating the writer, opening
                // the document, the header lines, the footer, closing) lands in the outer catch.
                // That catch sets a build error and still closes the document.
                try
                {
                    // Binds the writer to both the document and the file stream; this must happen
                    // before doc.Open, or nothing reaches the file.
                    PdfWriter.GetInstance(doc, fs);
                    doc.Open();

                    //define meta data for document
                    doc.AddAuthor("SelmeTia Nederland B.V");
                    // Metadata is added after doc.Open, as the order of these calls shows.
                    doc.AddSubject("Export van meidisch dossier van de app.");
                    doc.AddTitle("SelmeTia - Kopie Medisch Dossier");

                    //create header
                    Paragraph header = new Paragraph("SelmeTia - Kopie medisch dossier",headerFont);
                    doc.Add(header);

                    //create dateline
                    Paragraph dateLine = new Paragraph("Gemaakt op " + DateTime.Now.ToLongDateString());
                    doc.Add(dateLine);

                    //context of document
                    Paragraph introduction = new Paragraph("Dit bestand is een kopie van de door u ingevoerde gegevens op de profielpagina van de 'oude' groene medicijnalarm app van SelmeTia. Het bevat informatie uit de app die tot de datum van aanmaken door u is ingevoerd. Deze kopie dient als doel uw gegevens te bewaren buiten de app. In deze kopie staan uw algemene gegevens, medische gegevens, dagboek, labwaarden, voorschrijvers, allergieën en aandoeningen. Sla dit bestand veilig op en deel het niet zomaar met derden!");
                    doc.Add(introduction);

                    //create section for personal info
                    try
                    {
                        //place section and table
                        PlaceSectionHeader("Persoonsgegevens", doc);
                        // A null personalInfo (LoadData not called) throws inside
                        // CreatePersonalInfoTable. Because the header is placed inside this try,
                        // the header stays and is followed by the error line.
                        var personalInfoTable = CreatePersonalInfoTable();
                        doc.Add(personalInfoTable);
                    }
                    catch (Exception)
                    {
                        //create error line
                        Paragraph errorLine = new Paragraph("Fout bij het schrijven van persoonsgegevens in tabel.", errorLineFont);
                        doc.Add(errorLine);
                    }


                    //create section for sickness data
                    PlaceSectionHeader("Aandoeningen", doc);
                    // From here on the section header is placed outside the try, so it appears
                    // even when the section content fails.
                    try
                    {
                        //check if items are not empty
                        if(illnesses != null && illnesses.Any())
                        {
                            PdfPTable illnessTable = CreateIllnessTable();
                            doc.Add(illnessTable);
                        }
                        else
                        {
                            //create empty line
                            Paragraph emptyLine = new Paragraph("Er zijn geen geregistreerde aandoeningen in het profiel gevonden.", emptyLineFont);
                            doc.Add(emptyLine);
                        }
                    }
                    catch (Exception)
                    {
                        //create error line
                        Paragraph errorLine = new Paragraph("Fout bij het schrijven van aandoeningen in tabel.", errorLineFont);
                        doc.Add(errorLine);
                    }

                    //create section for practioners
                    PlaceSectionHeader("Behandelaren", doc);
                    try
                    {
                        // Each practitioner gets its own subsection header and table. A throw
                        // partway through keeps the tables already written and appends the error
                        // line after them.
                        if(practitioners != null && practitioners.Any())
                        {
                            foreach (PersonalInfoPractitioner practitioner in practitioners)
                            {
                                // Name and organisation are concatenated directly, so a null value
                                // shows as empty text in the header.
                                PlaceSubSectionHeader("Behandelaar " + practitioner.Name + " van " + practitioner.Organisation, doc);
                                var practitionerTable = CreatePractitionerTable(practitioner);
                                doc.Add(practitionerTable);
                            }
                        }
                        else
                        {
                            //create empty line
                            Paragraph emptyLine = new Paragraph("Er zijn geen voorschrijvers in profiel gevonden.", emptyLineFont);
                            doc.Add(emptyLine);
                        }
                    }
                    catch (Exception)
                    {
                        //create error line
                        Paragraph errorLine = new Paragraph("Fout bij het schrijven van voorschrijvers in tabel.", errorLineFont);
                        doc.Add(errorLine);
                    }

                    //create section for allergies
                    PlaceSectionHeader("allergieën", doc);
                    try
                    {
                        //check if items are not empty
                        if (allergies != null && allergies.Any())
                        {
                            PdfPTable allergiesTable = CreateAllergiesTable();
                            doc.Add(allergiesTable);
                        }
                        else
                        {
                            //create empty line
                            Paragraph emptyLine = new Paragraph("Er zijn geen geregistreerde allergieën in het profiel gevonden.", emptyLineFont);
                            doc.Add(emptyLine);
                        }
                    }
                    catch (Exception)
                    {
                        //create error line
                        Paragraph errorLine = new Paragraph("Fout bij het schrijven van allergieën in tabel.", errorLineFont);
                        doc.Add(errorLine);
                    }

                    //create section for personal info lab entries
                    PlaceSectionHeader("Labwaarden", doc);
                    try
                    {
                        if (labEntries != null && labEntries.Any())
                        {
                            foreach (PersonalInfoLabResult entry in labEntries)
                            {
                                // Any() on a string checks that it has at least one character, so
                                // both null and "" fall back to the ResultType enum name. For
                                // example, CustomName "" with unit "mmol/L" gives the ResultType
                                // name followed by " (mmol/L)".
                                if(entry.CustomName != null && entry.CustomName.Any())
                                    PlaceSubSectionHeader("Metingen voor labwaarde: " + entry.CustomName + " (" + entry.Unit + ")", doc);
                                else
                                    PlaceSubSectionHeader("Metingen voor labwaarde: " + entry.ResultType.ToString() + " (" + entry.Unit + ")", doc);

                                // One table per lab result type, with one row per measurement.
                                var labEntryTable = CreateLabEntryTable(entry);
                                doc.Add(labEntryTable);
                            }
                        }
                        else
                        {
                            //create empty line
                            Paragraph emptyLine = new Paragraph("Er zijn geen geregistreerde labwaarden in het profiel gevonden.", emptyLineFont);
                            doc.Add(emptyLine);
                        }
                    }
                    catch (Exception)
                    {
                        //create error line
                        Paragraph errorLine = new Paragraph("Fout bij schrijven van labwaarden in tabel.", errorLineFont);
                        doc.Add(errorLine);
                    }

                    //create diary section
                    PlaceSectionHeader("Dagboek", doc);
                    try
                    {
                        // LoadData assigns diaryEntries as an OrderByDescending query, which is
                        // deferred, so Any() and the foreach each re-sort the source returned by
                        // GetAll. Entries appear newest first.
                        if (diaryEntries != null && diaryEntries.Any())
                        {
                            foreach (var objecte in diaryEntries)
                            {
                                // Separates real entries from any other object. Non-entry objects,
                                // such as the month header strings built by CorrectDataSet, are
                                // written as a "Maand:" subsection header with no table.
                                if(objecte is SelmeTia.Models.UserDB.TimeLineEntry)
                                {
                                    SelmeTia.Models.UserDB.TimeLineEntry entry = (SelmeTia.Models.UserDB.TimeLineEntry)objecte;

                                    //place section and table
                                    PlaceSubSectionHeader(entry.TypeName.ToString() + " op " + entry.DateTime.ToShortDateString(), doc);
                                    // The document is passed in so CreateDiaryTable can write its
                                    // own error lines. Those lines are added while the table is
                                    // still being built, so they appear above the table that is
                                    // added here.
                                    var diaryTable = CreateDiaryTable(doc, entry);
                                    doc.Add(diaryTable);
                                }
                                else
                                    PlaceSubSectionHeader("Maand:" + objecte.ToString(), doc);

                                
                            }
                        }
                        else
                        {
                            Paragraph emptyLine = new Paragraph("Er zijn geen geregistreerde dagboekitems in het profiel gevonden.", emptyLineFont);
                            doc.Add(emptyLine);
                        }
                    }
                    catch (Exception)
                    {
                        //create error line
                        Paragraph errorLine = new Paragraph("Fout bij het schrijven van dagboek in tabel.", errorLineFont);
                        doc.Add(errorLine);
                    }

                    //create section for medical score
                    PlaceSectionHeader("Medische klachten", doc);
                    try
                    {
                        if (feelingScores != null && feelingScores.Any())
                        {
                            // One small table per feeling score, each without a subsection header.
                            foreach (FeelingScoreEntry entry in feelingScores)
                            {
                                var feelingScoreTable = CreateFeelingScoresTable(entry);
                                doc.Add(feelingScoreTable);
                            }
                        }
                        else
                        {
                            Paragraph emptyLine = new Paragraph("Er zijn geen medische klachten registraties in het profiel gevonden.",emptyLineFont);
                            doc.Add(emptyLine);
                        }
                    }
                    catch (Exception)
                    {
                        //create error line
                        Paragraph errorLine = new Paragraph("Fout bij het schrijven van medische klachten in tabel.", errorLineFont);
                        doc.Add(errorLine);
                    }

                    //footer section with do-not-share disclaimer
                    Paragraph footer = new Paragraph("Deze kopie is uitsluitend bestemd ter naslagwerk van hetgeen door de gebruiker zelf is opgeslagen in de medicijnwekker app van SelmeTia. Er kunnen geen rechten worden ontleend aan de inhoud en SelmeTia neemt geen verantwoordelijkheid over de kwaliteit en compleetheid van de getoonde informatie. Dit bestand mag uitsluitend gedeeld worden met expliciete toestemming van de eigenaar.  ", footerFont);
                    doc.Add(footer);

                    //close document and filestream
                    fs.Flush();
                    doc.Close();
                }
                catch (Exception)
                {
                    // If doc.Close itself throws here, the exception leaves Generate, because
                    // nothing catches it.
                    doc.Close();
                    errorMessage = "Oeps, er ging iets mis! (buildig the file)";
                }
            }
            else
            {
                // Reached only when filePath is null while the stream exists.
                errorMessage = "Oeps, er ging iets mis! (filestream or file is null)";
            }
            // Holds null when every step succeeded and errorMessage was never set on this
            // instance, otherwise the last message set.
            return errorMessage;
                
        }

        //try to place logo
        private void PlaceLogo(Document doc)
        {
            // Tries to add an image to the document and never lets a failure stop the export.
            try
            {
                // The image is fetched over the network, so it is attempted only when connectivity
                // reports internet access; without it the document simply has no logo.
                if(Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance("https://assets.example/logo.png");
                    // The image is scaled to 5 percent of its size and right aligned before it is
                    // added at the current position in the document.
                    gif.ScalePercent(5f);
                    gif.Alignment = iTextSharp.text.Image.ALIGN_RIGHT;
                    doc.Add(gif);
                }
            }
            catch (Exception e)
            {
                
            }
        }

        //place the header of each section
        private void PlaceSectionHeader(string name, Document doc)
        {
            // Leading 30 gives a tall line above the title, and 13 points of spacing after it
            // separate the title from its content. Subsection headers use the same leading with
            // only 5 points after.
            Paragraph section = new Paragraph(name, sectionHeaderFont);
            section.Leading = 30;
            section.SpacingAfter = 13;
            doc.Add(section);
        }
        private void PlaceSubSectionHeader(string value, Document doc)
        {
            Paragraph section = new Paragraph(value, subSectionHeaderFont);
            section.Leading = 30;
            section.SpacingAfter = 5;
            doc.Add(section);
        }

        private PdfPTable CreatePersonalInfoTable()
        {
            // With two columns, cells fill row by row, label then value. Every AddCell label needs
            // exactly one value cell after it, or every following pair shifts one column.
            PdfPTable table = new PdfPTable(2);
            table.HorizontalAlignment = Element.ALIGN_LEFT;
            table.DefaultCell.Border = 0;


            table.AddCell(new Paragraph("Naam"));
            // The three name parts are joined with single spaces, so a null or empty middle name
            // leaves a double space, for example "A", null, "B" gives "A  B".
            table.AddCell(new Paragraph(personalInfo.FirstName + " " + personalInfo.MiddleName + " " + personalInfo.LastName));

            table.AddCell(new Paragraph("Geslacht"));
            try
            {
                // Only Male and Female map to a word; any other Gender value prints "Onbekend".
                if (personalInfo.Gender == Gender.Male)
                {
                    table.AddCell(new Paragraph("Man"));
                }
                else if (personalInfo.Gender == Gender.Female)
                {
                    table.AddCell(new Paragraph("Vrouw"));
                }
                else
                {
                    table.AddCell(new Paragraph("Onbekend"));
                }
            }
            catch (Exception)
            {
            }

            table.AddCell(new Paragraph("Geboortedatum"));
            // ToShortDateString formats with the device's current culture, so the date layout
            // follows the phone settings.
            table.AddCell(new Paragraph(personalInfo.BirthDate.ToShortDateString()));

            table.AddCell(new Paragraph("Adres"));
            // Null text parts become empty strings. The house number addition is placed right
            // after the number with no space, so 12 and "b" give "12b", and the city follows " in
            // ".
            table.AddCell(new Paragraph(string.Format("{0} {1}{2} {3} in {4}", (personalInfo.Street ?? ""), personalInfo.HouseNumber, (personalInfo.HouseNumberAddition ?? ""), (personalInfo.Zipcode ?? ""), (personalInfo.City ?? "" ))));

            table.AddCell(new Paragraph("E-mail"));
            table.AddCell(new Paragraph(personalInfo.Email));

            table.AddCell(new Paragraph("Lengte"));
            // Length and weight are printed with their default ToString and a fixed unit suffix,
            // cm and kg.
            table.AddCell(new Paragraph(personalInfo.Length.ToString() + " cm"));

            table.AddCell(new Paragraph("Gewicht"));
            table.AddCell(new Paragraph(personalInfo.Weight.ToString() + " kg"));

            table.AddCell(new Paragraph("Bloedgroep"));
            table.AddCell(new Paragraph(personalInfo.BloodType));

            table.AddCell(new Paragraph("Verzekering"));
            // Insurer name and number are joined with " : "; nulls become empty text on either
            // side.
            table.AddCell(new Paragraph(personalInfo.InsuranceName + " : " + personalInfo.InsuranceNumber));

            return table;
        }

        /// <summary>
        /// Builds one row per illness in the illnesses field, each with the same "Aandoening"
        /// label.
        /// </summary>
        private PdfPTable CreateIllnessTable()
        {
            PdfPTable table = new PdfPTable(2);
            table.DefaultCell.Border = 0;
            table.HorizontalAlignment = Element.ALIGN_LEFT;

            foreach (PersonalInfoIllness illness in illnesses)
            {
                table.AddCell(new Paragraph("Aandoening"));
                table.AddCell(new Paragraph(illness.Description));
            }

            return table;
        }

        /// <summary>
        /// Same layout as the illness table: one "Allergie" row per stored allergy description.
        /// </summary>
        private PdfPTable CreateAllergiesTable()
        {
            PdfPTable table = new PdfPTable(2);
            table.DefaultCell.Border = 0;
            table.HorizontalAlignment = Element.ALIGN_LEFT;

            foreach (PersonalInfoAllergy allergy in allergies)
            {
                table.AddCell(new Paragraph("Allergie"));
                table.AddCell(new Paragraph(allergy.Description));
            }

            return table;
        }

        /// <summary>
        /// Builds a fixed five-row table for one practitioner: name, organisation, specialism, city
        /// and phone number.
        /// </summary>
        private PdfPTable CreatePractitionerTable(PersonalInfoPractitioner entry)
        {
            PdfPTable table = new PdfPTable(2);
            table.DefaultCell.Border = 0;
            table.HorizontalAlignment = Element.ALIGN_LEFT;

            
            table.AddCell(new Paragraph("Naam"));
            table.AddCell(new Paragraph(entry.Name));

            table.AddCell(new Paragraph("Organisatie"));
            table.AddCell(new Paragraph(entry.Organisation));

            table.AddCell(new Paragraph("Specialisme"));
            table.AddCell(new Paragraph(entry.Specialism));

            table.AddCell(new Paragraph("Plaats"));
            table.AddCell(new Paragraph(entry.City));

            table.AddCell(new Paragraph("Telefoonnummer"));
            table.AddCell(new Paragraph(entry.Phonenumber));

            return table;
        }

        /// <summary>
        /// Builds one row per measurement of a single lab result type, date on the left and value
        /// with unit on the right.
        /// </summary>
        private PdfPTable CreateLabEntryTable(PersonalInfoLabResult entry)
        {
            PdfPTable table = new PdfPTable(2);
            table.DefaultCell.Border = 0;
            table.HorizontalAlignment = Element.ALIGN_LEFT;

           
            // With no results, a "Geen meting bekend" label is paired with an empty cell so the
            // two-column row is complete.
            if(entry.Results != null && entry.Results.Any())
            {
                var index = 1;
                foreach (LabResult result in entry.Results)
                {
                    table.AddCell(new Paragraph(result.Date.ToShortDateString() ?? ""));
                    // A null unit becomes "", leaving the value followed by a trailing space.
                    table.AddCell(new Paragraph($"{result.Value} {entry.Unit ?? ""}"));
                    index++;
                }
            }
            else
            {
                table.AddCell(new Paragraph("Geen meting bekend"));
                table.AddCell(new Paragraph(""));
            }
                

            return table;
        }

        /// <summary>
        /// Builds one table per feeling score: creation date, optional type and the amount.
        /// </summary>
        private PdfPTable CreateFeelingScoresTable(FeelingScoreEntry entry)
        {
            PdfPTable table = new PdfPTable(2);
            table.DefaultCell.Border = 0;
            table.HorizontalAlignment = Element.ALIGN_LEFT;

            table.AddCell(new Paragraph("Gemaakt op"));
            table.AddCell(new Paragraph(entry.Date.ToLongDateString()));

            // The Type row is skipped entirely when TypeString is null, so such tables have two
            // rows instead of three.
            if(entry.TypeString != null)
            {
                table.AddCell(new Paragraph("Type"));
                table.AddCell(new Paragraph(entry.TypeString.ToString()));
            }

            table.AddCell(new Paragraph("Waarde"));
            // The amount is printed as a score out of 5, for example 3 gives "3 van 5".
            table.AddCell(new Paragraph($"{entry.Amount.ToString()} van 5"));

            return table;
        }

        
        /// <summary>
        /// Starts with three rows (type, date, description). Feeling entries stop there; other
        /// types add illness, practitioner, medication, allergy and attack rows. Each group has its
        /// own try and writes its error line straight to the document, so a failing group only
        /// drops its own rows.
        /// </summary>
        private PdfPTable CreateDiaryTable(Document doc, TimeLineEntry tEntry)
        {

            PdfPTable table = new PdfPTable(2);
            table.DefaultCell.Border = 0;
            table.HorizontalAlignment = Element.ALIGN_LEFT;

            table.AddCell(new Paragraph("Type"));
            table.AddCell(new Paragraph(tEntry.TypeName));

            table.AddCell(new Paragraph("Gemaakt op"));
            table.AddCell(new Paragraph(tEntry.DateTime.ToShortDateString()));

            table.AddCell(new Paragraph("Beschrijving"));
            table.AddCell(new Paragraph(tEntry.Description));

            // Feeling entries return here, so they never show illness, practitioner, medication,
            // allergy or attack rows even when those are set.
            if (tEntry.Type.Equals(BackupTimeLineEntryType.Feeling))
            {
                return table;
            }


            try
            {
                try
                {
                    //add illness
                    if (tEntry?.Illness != null)
                    {
                        table.AddCell(new Paragraph("Aandoening"));
                        // The elements of the entry's Illness value are joined with ", " into one
                        // cell.
                        table.AddCell(new Paragraph(string.Join(", ", tEntry.Illness)));
                    }
                }
                catch(Exception e) { doc.Add(new Paragraph("Fout bij schrijven van aandoeningen in dagboektabel.", errorLineFont)); }

                try
                {
                    //add practitioner
                    if(tEntry?.Practitioner != null)
                    {
                        table.AddCell(new Paragraph("Behandelaar"));
                        table.AddCell(new Paragraph(tEntry.Practitioner));
                    }
                }
                catch (Exception e) { doc.Add(new Paragraph("Fout bij schrijven van behandelaar in dagboektabel.", errorLineFont)); }

                try
                {
                    // Medication rows all use the same label "Medicijn ", without a number; the
                    // value is name and strength separated by a space.
                    if (tEntry.Medication != null && (tEntry != null && tEntry.Medication.Any()))
                    {
                        //add medication
                        var innerIndex = 1;
                        foreach (UserProduct medication in tEntry.Medication)
                        {
                            table.AddCell(new Paragraph("Medicijn "));
                            table.AddCell(new Paragraph(medication.Name + " " + medication.Strength));
                            innerIndex++;
                        }
                    }
                }
                catch (Exception e) { doc.Add(new Paragraph("Fout bij schrijven van medicatie in dagboektabel.", errorLineFont)); }

                try
                {
                    //add allergies
                    if(tEntry.Allergies != null && (tEntry != null && tEntry.Allergies.Any()))
                    {
                        var innerIndex = 1;
                        // Allergies are numbered from 1 in the label, so two allergies give
                        // "Allergie 1" and "Allergie 2".
                        foreach (string allergy in tEntry.Allergies)
                        {
                            table.AddCell(new Paragraph("Allergie " + innerIndex.ToString()));
                            table.AddCell(new Paragraph(allergy));
                            innerIndex++;
                        }
                    }
                
                }
                catch (Exception e) { doc.Add(new Paragraph("Fout bij schrijven van allergieën in dagboektabel.", errorLineFont)); }

                // Each attack adds eight label/value rows, all prefixed "Aanval n |" with n
                // counting from 1, so the attacks of one entry stay apart in the table.
                if(tEntry.NEF_Attacks != null && (tEntry != null && tEntry.NEF_Attacks.Any()))
                {
                    try
                    {
                        //check for events
                        var innerIndex = 1;
                        foreach (TimeLineEntryNEF_Attack attack in tEntry.NEF_Attacks)
                        {
                            // Loads the attack's related timeline entry before its fields are
                            // read.
                            attack.LoadChild(TimeLineEntryNEF_AttackTable.Child.TimeLineEntry);

                            string type = "onbekend";
                            try
                            {
                                // If building the type name throws, the cell keeps the default
                                // text "onbekend" and the attack rows are still written.
                                type = TimeLineEntryNEF_Attack.GetTypeName(
                                        attack.NEF_Attack_MainType,
                                        attack.NEF_Attack_PartialType,
                                        attack.NEF_Attack_GeneralType,
                                        attack.NEF_Attack_CustomType);
                            }
                            catch(Exception e) { }

                            table.AddCell(new Paragraph("Aanval " + innerIndex.ToString() + " | Aanvalstype"));
                            table.AddCell(new Paragraph(type));

                            table.AddCell(new Paragraph("Aanval " + innerIndex.ToString() + " | Datum en tijdstip"));
                            // The date row uses the parent diary entry's date in long form, so
                            // every attack of one entry shows the same date.
                            table.AddCell(new Paragraph(tEntry.DateTime.ToLongDateString()));

                            table.AddCell(new Paragraph("Aanval " + innerIndex.ToString() + " | Intensiteit"));
                            table.AddCell(new Paragraph(attack.NEF_Attack_Intensity.ToString()));

                            table.AddCell(new Paragraph("Aanval " + innerIndex.ToString() + " | Gevoeld?"));
                            table.AddCell(new Paragraph(attack.NEF_Attack_FeltIt ? "Ja" : "Nee"));

                            table.AddCell(new Paragraph("Aanval " + innerIndex.ToString() + " | Duur"));
                            // Minutes and seconds are printed as two separate stored fields, not
                            // combined into one duration.
                            table.AddCell(new Paragraph(" duur in minuten: " + attack.DurationMinutes.ToString() + " | duur in seconden " + attack.DurationSeconds.ToString()));

                            table.AddCell(new Paragraph("Aanval " + innerIndex.ToString() + " | Hersteltijd"));
                            table.AddCell(new Paragraph(attack.NEF_Attack_RecoveryPeriod));

                            table.AddCell(new Paragraph("Aanval " + innerIndex.ToString() + " | Afgebroken"));
                            table.AddCell(new Paragraph(attack.NEF_Attack_Aborted ? "Ja" : "Nee"));

                            table.AddCell(new Paragraph("Aanval " + innerIndex.ToString() + " | Notitie"));
                            table.AddCell(new Paragraph(attack.NEF_Attack_Note));
                            innerIndex++;
                        }
                    }
                    catch(Exception e)
                    {
                        doc.Add(new Paragraph("Fout bij schrijven van epilepsieaanval in tabel.", errorLineFont));
                    }
                }
            }
            catch (Exception e)
            {
                // Catches anything thrown outside the inner try blocks, such as reading
                // NEF_Attacks on a broken entry; the rows added before the failure stay in the
                // returned table.
                doc.Add(new Paragraph("Fout! Aandoening, zorgprofessional of medicijn(en) konden niet geladen worden.", errorLineFont));
            }
            return table;
        }

        //load data from database
        public virtual void LoadData() 
        {
            // Generate reads only these fields. Without this call every list is null, so the data
            // sections show their empty lines, and the null personalInfo turns the personal
            // section into an error line.
            personalInfo = PersonalInfo.Instance;
            illnesses = PersonalInfoIllness.GetAll().ToList();
            practitioners = PersonalInfoPractitioner.GetAll().ToList();
            allergies = PersonalInfoAllergy.GetAll().ToList();
            diaryEntries = SelmeTia.Models.UserDB.TimeLineEntry.GetAll().OrderByDescending(e => e.DateTime);
            // Assigned as returned, without ToList, unlike the other lists.
            feelingScores = FeelingScoreEntry.GetAll();
            labEntries = PersonalInfoLabResult.GetAll().ToList();
            // Built from diaryEntries, so the diary query must be assigned first; CorrectDataSet
            // also loads each entry's children while it walks them.
            diaryEntriesPlusHeaders = CorrectDataSet(diaryEntries);
        }
            
        //open share dialog
        public async Task<bool> Open()
        {
            try
            {
                // Shares whatever file filePath points to. Any exception from building or sending
                // the request is caught and reported as false.
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = "Verstuur kopie van SelmeTia medisch dossier",
                    File = new ShareFile(filePath)
                });
                return true;
            }
            catch(Exception e)
            {
                return false;
            }
        }

        //generate filestream
        private FileStream GenerateFilestream()
        {
            try
            {
                // The random id runs from 1 to 999, because the upper bound of Next is exclusive.
                // It prefixes the file name so repeated exports usually get different files;
                // FileMode.Create overwrites a file that has the same id.
                var rnd = new Random();
                var fileId = rnd.Next(1, 1000);
                string appDataPath = FileSystem.AppDataDirectory;
                // Sets filePath before the stream is opened, so the path is stored even when
                // opening the stream then throws.
                this.filePath = Path.Combine(appDataPath, fileId.ToString() + "-kopie-medisch-dossier-selmetia.pdf");
                var fs = new FileStream(filePath,FileMode.Create);
                return fs;
            } 
            catch (Exception e)
            {
                return null;
            }
        }

        //check for permission in android
        private async Task<bool> CheckPermissions()
        {
            try
            {
                // Both storage permissions are checked first, and a request is made only when
                // neither one is granted.
                var resultRead = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                var resultWrite = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                if (resultRead != PermissionStatus.Granted && resultWrite != PermissionStatus.Granted)
                {
                    await Permissions.RequestAsync<Permissions.StorageRead>();
                    await Permissions.RequestAsync<Permissions.StorageWrite>();
                }
                // Returns true whatever the requests return; false comes only from an exception in
                // the checks or requests.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //convert timeline data with headers for monthly interval
        public static IList<object> CorrectDataSet(IEnumerable<SelmeTia.Models.UserDB.TimeLineEntry> entries)
        {
            // Walks the entries in the order given and adds a month header string before the first
            // entry and whenever month or year differ from the previous entry. For example, two
            // entries in May and then one in April of the same year give: "5-year", entry, entry,
            // "4-year", entry.
            IList<object> items = new List<object>();
            SelmeTia.Models.UserDB.TimeLineEntry lastEntry = null;
            //check if entry is out of range, place header
            foreach (SelmeTia.Models.UserDB.TimeLineEntry entry in entries)
            {
                // Loads related data on each entry as a side effect, on the same entry objects
                // that go into the result list.
                entry.LoadChildren();
                if (lastEntry == null || (lastEntry.DateTime.Month != entry.DateTime.Month || lastEntry.DateTime.Year != entry.DateTime.Year))
                {
                    // The month is not zero-padded, so May is written as "5-" followed by the
                    // four-digit year.
                    items.Add(entry.DateTime.Month.ToString() + "-" + entry.DateTime.Year.ToString());
                }
                lastEntry = entry;
                items.Add(entry);
            }
            return items;
        }
    }
}
