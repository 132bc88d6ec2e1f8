/*
 * Signals an unsupported database version with a fixed message.
 */
using System;

namespace SelmeTia
{
	public class DatabaseVersionNotSupportedException : Exception
	{
		public override string Message { get { return "Database version not supported yet"; } }
	}
}
