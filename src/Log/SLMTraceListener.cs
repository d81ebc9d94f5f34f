using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace BelneLia.SLM.SLMCommute.Log
{
	/// <summary>
	/// Custom listener that prefixes each message with the local date and time and a
	/// millisecond count, and appends the calling class and function.
	/// </summary>
	public class SLMTraceListener : TextWriterTraceListener
	{
		/// <summary>
		/// The name "SLMTraceSwitch" is the key that configuration uses to set the level.
		/// </summary>
		public static readonly TraceSwitch TraceSwitch = new TraceSwitch("SLMTraceSwitch", "SLM Trace Switch");

		public SLMTraceListener(Stream stream, string name) : base (stream, name)
		{}
		public SLMTraceListener(Stream stream) : base (stream)
		{}

		public SLMTraceListener(string fileName, string name) : base (fileName, name)
		{}
		public SLMTraceListener(string fileName) : base (fileName)
		{}

		public SLMTraceListener(TextWriter writer, string name) : base (writer, name)
		{}
		public SLMTraceListener(TextWriter writer) : base (writer)
		{}

		/// <summary>
		/// Write a message to detail that events has occurred, prefixed with the local time and a millisecond count.
		/// </summary>
		/// <param name="message">Message to display without \n.</param>
		public override void Write(string message)
		{
			// The date and time text follows the current culture's format.
			base.Write(System.DateTime.Now.ToString());
			base.Write(" ");
			// A tick is 100 ns, so dividing by 10000 gives milliseconds since 0001-01-01. For
			// example, 15,000,000 ticks gives 1500.
			System.Int64 ticks = System.DateTime.Now.Ticks / 10000;
			base.Write(ticks.ToString());
			base.Write(" ");
			base.Write(message + getPreambleMessage());
		}

		/// <summary>
		/// Write a message to detail that events has occurred, prefixed with the local time and a millisecond count.
		/// </summary>
		/// <param name="message">Message to display with \n.</param>
		public override void WriteLine(string message)
		{
			base.Write(System.DateTime.Now.ToString());
			base.Write(" ");
			System.Int64 ticks = System.DateTime.Now.Ticks / 10000;
			base.Write(ticks.ToString());
			base.Write(" ");
			// The calling class and method go after the message and before the line break.
			base.WriteLine(message + getPreambleMessage());
		}

		private string GetStackTraceMessage()
		{
			StringBuilder stb = new StringBuilder();
            StackTrace trace = new StackTrace(fNeedFileInfo: true);

			for (int i = 0; i < trace.FrameCount; i++)
			{
				StackFrame frame = trace.GetFrame(i);

				stb.Append (" Method:");
				stb.Append (frame.GetMethod());
				stb.Append (" File: ");
				stb.Append (frame.GetFileName());
				stb.Append (" Line Number: ");
				stb.Append (frame.GetFileLineNumber());
			}

			return stb.ToString();
		}


        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so the caller search below starts
        /// from a known frame instead of one merged into Write or WriteLine.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private string getPreambleMessage()
		{
			StringBuilder message = new StringBuilder();

            var stackTrace = new StackTrace();
            string className= "";
            MethodBase methodDetails;
            int frame = 0;
            // Frame 0 is this method. Frames are skipped while they belong to System classes, such
            // as Trace's dispatch, or to this listener, so the first frame reported is the code
            // that logged; the last frame is reported when there is none, and a method with no
            // type, such as a dynamic method, gives an empty class name.
            do {
                frame = frame + 1;
                methodDetails = stackTrace.GetFrame(frame).GetMethod();
                className = methodDetails.ReflectedType?.FullName ?? "";
            } while(frame + 1 < stackTrace.FrameCount && (className.StartsWith("System") || className.EndsWith("SLMTraceListener")));

			message.Append(": Function: ");
			message.Append(className);
			message.Append(".");
			message.Append(methodDetails.Name);
			message.Append(" ");

			return message.ToString();
		}
	}
}
