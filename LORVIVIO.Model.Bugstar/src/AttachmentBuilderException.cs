/*
 * Exception type for failures while building an attachment; each constructor passes its arguments
 * to the matching Exception constructor, including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Bugstar
{
	public class AttachmentBuilderException : Exception
	{
		public AttachmentBuilderException() { }
		
		public AttachmentBuilderException(string message) : base(message) { }
		
		public AttachmentBuilderException(string message, Exception inner) : base(message, inner) { }
		
		public AttachmentBuilderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

} // LORVIVIO.Model.Bugstar namespace
