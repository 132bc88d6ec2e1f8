/*
 * Signals that no migration step exists for a database version; the message appends the first
 * missing version to fixed text.
 */
using System;
namespace SelmeTia {
	public class DataBaseMigrationMissingException : Exception {
		public DataBaseMigrationMissingException(string versionMissing) {
			this.FirstMigrationVersionMissing = versionMissing;
		}

		public string FirstMigrationVersionMissing { get; }

		public override string Message { get { return "There is no implementation of migrating database version: " + FirstMigrationVersionMissing; } }
	}
}
