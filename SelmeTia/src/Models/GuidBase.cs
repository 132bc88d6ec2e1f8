using Newtonsoft.Json;

using SQLite;

using System;
using System.Linq;

namespace SelmeTia.Models
{
    // Have to split base class into GuidBase and MedicineDBBase to make both the server
    // JSON format parsable and the SQLite database usable.
    //
    // ID's from SQLite and Cosmos are not compatible. This class is intended for
    // tables containing data in the format as supplied by the Cosmos backend,
    // which supplies ID's strings in the form of a Guid.
    public abstract class GuidBase
    {
        /// <summary>
        /// The server "_id" doubles as the SQLite primary key, so stored rows are unique by that
        /// string.
        /// </summary>
        [PrimaryKey]
        [JsonProperty(PropertyName = "_id")]
        public string guid { get; set; }
    }
}
