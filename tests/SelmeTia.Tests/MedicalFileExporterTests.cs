/*
 * Checks the medical file exporter in-process. The test saves one item of each medical-file kind
 * to the shared anonymous-user database, generates the PDF, and searches its extracted text.
 * TextOf, which does the extraction, reads the strings from each page's text operators;
 * HomeJobTests uses it as well for PDFs shared from the phone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using iTextSharp.text.pdf;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.FeelingScore;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Util;
using Xunit;

namespace SelmeTia.Tests
{
    [Collection(AnonymousUserDatabaseCollection.Name)]
    public class MedicalFileExporterTests
    {
        // The file the exporter wrote, which the app hands to the share sheet.
        private class Exporter : MedicalFileExporter
        {
            /// <summary>
            /// Exposes the exporter's inherited filePath field, so the test can read the file and
            /// then delete it.
            /// </summary>
            public string FilePath => filePath;
        }

        // The strings the pages show (the Tj and TJ operators); this iTextSharp has no PdfTextExtractor.
        internal static string TextOf(string pdf)
        {
            var reader = new PdfReader(pdf);
            var text = new StringBuilder();
            for (var page = 1; page <= reader.NumberOfPages; page++)
            {
                // Each page's raw content stream is tokenised and parsed one operator at a time.
                var parser = new PdfContentParser(new PrTokeniser(reader.GetPageContent(page)));
                var operands = new List<PdfObject>();
                // Parse fills operands with the operator's operands followed by the operator
                // itself; an empty list marks the end of the stream.
                while (parser.Parse(operands).Count > 0)
                {
                    // For TJ the first operand is an array that mixes strings with spacing
                    // numbers, so its items are used; for Tj the operand list itself holds the
                    // string.
                    var strings = operands[0] is PdfArray array ? array.ArrayList : operands;
                    if (operands.Last().ToString() is "Tj" or "TJ")
                        text.AppendLine(string.Concat(strings.OfType<PdfString>().Select(s => s.ToUnicodeString())));
                }
            }
            // The reader is closed before the text is returned.
            reader.Close();
            return text.ToString();
        }

        [Fact]
        public async Task TheExportedPdfHoldsTheMedicalFileEntries()
        {
            var info = PersonalInfo.Instance;
            info.FirstName = "Anna";
            info.LastName = "Jansen";
            info.Save();
            new PersonalInfoIllness { Description = "Astma" }.Save();
            new PersonalInfoAllergy { Description = "Penicilline" }.Save();
            new PersonalInfoPractitioner { Name = "Dr. de Vries", Organisation = "Huisartsenpraktijk Centrum" }.Save();
            var lab = new PersonalInfoLabResult { ResultType = ResultType.Custom, CustomName = "Vitamine B12", CustomUnit = "pmol/l" };
            lab.Results = new List<LabResult> { new LabResult { Date = DateTime.Today, Value = 250 } };
            lab.Save();
            var feeling = new FeelingScoreType("Vermoeidheid");
            feeling.Save();
            new FeelingScoreEntry { TypeId = feeling.Id, Amount = 4, Date = DateTime.Now }.Save();
            new TimeLineEntry { Type = TimeLineEntryType.Note, DateTime = DateTime.Now, Description = "Hoofdpijn na het ontbijt", Illness = new List<string> { "Migraine" } }.Save();

            var exporter = new Exporter();
            exporter.LoadData();
            // LoadData has to run before Generate, which returns null on success.
            Assert.Null(await exporter.Generate());

            var text = TextOf(exporter.FilePath);
            // The file is read first and deleted before the asserts, so a failing assert still
            // leaves no file behind.
            File.Delete(exporter.FilePath);
            // The expected name has two spaces between the first and last name, and the score 4
            // must read 4 van 5.
            Assert.All(new[] { "Anna  Jansen", "Astma", "Penicilline", "Behandelaar Dr. de Vries van Huisartsenpraktijk Centrum",
                "Metingen voor labwaarde: Vitamine B12 (pmol/l)", "250 pmol/l", "Vermoeidheid", "4 van 5", "Hoofdpijn na het ontbijt", "Migraine" },
                entry => Assert.Contains(entry, text));
        }
    }
}
