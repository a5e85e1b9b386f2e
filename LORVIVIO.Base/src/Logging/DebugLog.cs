/*
 * Routes trace text into Log.Log__Debug once registered as a listener; Write and WriteLine forward
 * identically, adding no line break.
 */
using System.Diagnostics; 
using System.Runtime.CompilerServices; 
namespace LORVIVIO.Base.Logging 
{ 
	public class DebugLog : TraceListener
	{ 
		public override void Write(string message) 
		{ 
			Log.Log__Debug(message);
		} 

		public override void WriteLine(string message) 
		{
			Log.Log__Debug(message);
		}
	} 
} 
