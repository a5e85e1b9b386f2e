/*
 * Exception that carries the unrecognised type discriminator, and whose Message puts that
 * discriminator inside square brackets.
 */
using System;

namespace LORVIVIO.TechArt.Data.Exceptions
{
    public class TypeDiscriminatorInvalidException : Exception
    {

        public String TypeDiscriminator { get; }

        public TypeDiscriminatorInvalidException(String typeDiscriminator)
        {
            TypeDiscriminator = typeDiscriminator;
        }

        public override string Message
        {
            // The message is built on each read: a discriminator of "Foo" gives "[Foo]", and a
            // null discriminator gives empty brackets, because concatenation treats null as empty.
            get { return "Unknown type discriminator encountered [" + TypeDiscriminator + "] or the target type is abstract."; }
        }
    }
}
