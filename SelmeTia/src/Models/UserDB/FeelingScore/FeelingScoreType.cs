/*
 * Stores feeling-score types in a synced table, each with a name and a fractional OrderInTable
 * that sets display order. The subclass lazily loads the type's entries by TypeId, logs analytics
 * on adding and removing, and reorders types. A move gives the moved type an OrderInTable between
 * its new neighbours, so only it is saved, plus the old first type when moving to the front.
 * SetOrderToIntegers renumbers everything to 0..n-1 to restore whole-number gaps.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Models.UserDB.FeelingScore
{
    [JsonObject(Title = "FeelingScoreType")]
    public class FeelingScoreTypeTable : SynchedBase<FeelingScoreType, FeelingScoreTypeTable, FeelingScoreTypeTable.Child>, IFeelingScoreType
    {
        private const string TableTitle = "FeelingScoreType";

        static FeelingScoreTypeTable()
        {
            TableName = TableTitle;
        }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {

        }

        public enum Child
        {
            Entries
        }

        public string Name { get; set; }

        /// <summary>
        /// A double, so a midpoint always fits between two neighbours without renumbering the rest.
        /// </summary>
        public double OrderInTable { get; set; }


    }

    public class FeelingScoreType : FeelingScoreTypeTable
    {
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.Entries:
                    // Loads the entries once, matching each entry's TypeId against this Id.
                    if (Entries == null)
                        Entries = FeelingScoreEntry.Where(e => e.TypeId == Id);
                    break;
            }
        }

        public override string Save()
        {
            if (Id == null && AnalyticsLoggerDelegate.LogEvent != null)
                AnalyticsLoggerDelegate.LogEvent("symptom_added", null, null);

            return base.Save();
        }

        public override void Delete()
        {
            if (Id != null && AnalyticsLoggerDelegate.LogEvent != null)
                AnalyticsLoggerDelegate.LogEvent("symptom_removed", null, null);

            base.Delete();
        }

        public static IEnumerable<FeelingScoreType> GetAllOrdered()
        {
            return GetAll().OrderBy(x => x.OrderInTable);
        }

        public static void MoveFeelingScoreTypeFromTo(int sourceIndex, int destinationIndex)
        {
            // Both indices are positions in the list sorted by OrderInTable.
            if (sourceIndex == destinationIndex) return;

            List<FeelingScoreType> types = new List<FeelingScoreType>();
            foreach (var type in GetAll().OrderBy(m => m.OrderInTable))
            {
                type.LoadChildren();
                types.Add(type);
            }

            var count = types.Count;
            var mover = types[sourceIndex];
            // Moving to the end places the mover one past the current last, so a last value of 3
            // gives 4.
            if (destinationIndex == count - 1)
            {
                mover.OrderInTable = types[count - 1].OrderInTable + 1;
            }
            else if (destinationIndex == 0)
            {
                // Moving to the front halves the second type's value for the old first, or uses 1
                // if only one type exists, and gives the mover 0. For example, orders 0, 1, 2 with
                // index 2 moved to the front become mover 0, old first 0.5, then 1.
                types[0].OrderInTable = count == 1 ? 1 : types[1].OrderInTable / 2;
                types[0].Save();
                mover.OrderInTable = 0;
            }
            else
            {
                // Moving up takes the midpoint of the slots at destination-1 and destination,
                // which places the mover before the current occupant. Moving down takes the
                // midpoint of destination and destination+1. With orders 0, 1, 2, 3, moving 3 to 1
                // gives 0.5, and moving 0 to 2 gives 2.5.
                if (sourceIndex > destinationIndex)
                {
                    mover.OrderInTable = (types[destinationIndex - 1].OrderInTable + types[destinationIndex].OrderInTable) / 2;
                }
                else
                {
                    mover.OrderInTable = (types[destinationIndex + 1].OrderInTable + types[destinationIndex].OrderInTable) / 2;
                }

            }
            mover.Save();
        }


        public static void SetOrderToIntegers()
        {
            var types = new List<FeelingScoreType>();
            foreach (var type in GetAll().OrderBy(m => m.OrderInTable))
            {
                types.Add(type);
            }

            for (var i = 0; i < types.Count; i++)
            {
                // Saves only the types whose value actually changes.
                if (types[i].OrderInTable == i) continue;
                types[i].OrderInTable = i;
                types[i].Save();
            }
        }
        /// <summary>
        /// The cascade option applies SQLiteNetExtensions' recursive operations to the entries
        /// along with their type.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<FeelingScoreEntry> Entries { get; set; }


        public FeelingScoreType(string Name)
        {
            // The parameter shadows the property, so this. is needed to assign the property.
            this.Name = Name;
        }

        public FeelingScoreType()
        { }
    }
}
