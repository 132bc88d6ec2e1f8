/*
 * Exception types that report a stack trace supplied by the caller. Each constructor stores the
 * given trace, and the overridden read-only StackTrace property returns it instead of the trace
 * the runtime would capture.
 */
using System;
using Xamarin.Essentials;

namespace SelmeTia.Util
{
	public class CustomException : Exception
	{
		public CustomException(string message, string trace) : base(message)
		{
			StackTrace = trace;
		}

		public CustomException(string message, string trace, Exception innerException) : base(message, innerException)
		{
			StackTrace = trace;
		}

		public override string StackTrace { get; }
	}

	public class CreateMessageForFutureNullReference : Exception
	{
		public CreateMessageForFutureNullReference(string message, string trace) : base(message)
		{
			StackTrace = trace;
		}

		public override string StackTrace { get; }
	}
}
