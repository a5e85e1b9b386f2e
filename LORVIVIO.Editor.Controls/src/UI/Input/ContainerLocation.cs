using System;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents the location of a container, identified by the container's id.
    /// </summary>
    public readonly struct ContainerLocation : IEquatable<ContainerLocation>
    {
        public ContainerLocation(Guid id)
        {
            Id = id;
        }

        /// <summary>
        /// Gets the id of the container that this location is for.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Determines if the specified container locations are not equal
        /// </summary>
        public static bool operator !=(ContainerLocation a, ContainerLocation b)
        {
            return !Equals(a, b);
        }

        /// <summary>
        /// Determines if the specified container locations are equal
        /// </summary>
        public static bool operator ==(ContainerLocation a, ContainerLocation b)
        {
            // This binds to the private static Equals overload, not object.Equals, so neither
            // argument is boxed.
            return Equals(a, b);
        }

        /// <summary>
        /// Determines the equality of the current object to the other object.
        /// </summary>
        /// <param name="obj">The other object</param>
        /// <returns>The equality result</returns>
        public override bool Equals(object obj)
        {
            // Only another ContainerLocation can be equal; null or any other type returns false.
            return obj is ContainerLocation location ? Equals(this, location) : false;
        }

        /// <summary>
        /// Determines the equality of the current object to the other object.
        /// </summary>
        /// <param name="location">The other object</param>
        /// <returns>The equality result</returns>
        public bool Equals(ContainerLocation location)
        {
            return Equals(this, location);
        }

        /// <summary>
        /// Gets the hash code for this location
        /// </summary>
        public override int GetHashCode()
        {
            // This must keep using only Id, matching the comparison in the private Equals.
            return Id.GetHashCode();
        }

        /// <summary>
        /// Returns a string representation of this location
        /// </summary>
        public override string ToString()
        {
            return Id.ToString();
        }

        /// <summary>
        /// Determines if the locations are the same
        /// </summary>
        private static bool Equals(ContainerLocation a, ContainerLocation b)
        {
            // All equality members route here, so this comparison alone defines equality, and
            // GetHashCode must hash the same field to stay consistent with it. A
            // default-constructed location has an empty Guid and equals every other default
            // location.
            return a.Id == b.Id;
        }
    }
}
