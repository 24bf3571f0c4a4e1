/*
 * Exception that records which member threw it and at what source line, filled in by the
 * compiler's caller-info defaults. These two fields survive serialization and lead the ToString
 * output.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace zentaLio
{
	[Serializable]
	public class FormNotExpectedElementException : Exception
	{
		String method;
		int line;

		public FormNotExpectedElementException(String message, [CallerLineNumber] int line = 0, [CallerMemberName] string method = "")
			: base(message)
		{
			this.method = method;
			this.line = line;
		}
		/// <summary>
		/// Restores the two extra fields from the keys written in GetObjectData below, so the names
		/// must match.
		/// </summary>
		protected FormNotExpectedElementException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.method = info.GetString("method");
			this.line = info.GetInt32("line");
		}
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("method", method);
			info.AddValue("line", line);
		}
		public override String ToString()
		{
			return this.method + ":" + this.line + Environment.NewLine + base.ToString();
		}

	}
}
