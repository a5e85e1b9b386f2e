using System;
using System.Collections.Generic;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Util
{
    /// <summary>
    /// Depth-first name searches over nested member definitions. Only arrays and structures are
    /// descended into; any other member kind yields null.
    /// </summary>
    public static class Member
    {
        #region Struct Member.
        /// <summary>
        /// Finds the structure member anywhere within a member structure or array based on the
        /// names of the member.
        /// </summary>
        /// <param name="member">
        /// The member to search inside.
        /// </param>
        /// <param name="name">
        /// The name of the structure to find.
        /// </param>
        /// <returns>
        /// The member structure with the specified name if it exists, otherwise null.
        /// </returns>
        public static StructMember FindStructMemberByName(IMember member, String name)
        {
            if (member is ArrayMember)
            {
                ArrayMember a = (member as ArrayMember);
                Dictionary<String, IMember> members;
                if (a.ElementType is StructMember)
                {
                    // The comparison ignores case, so "Foo" matches "FOO". The array's element
                    // structure itself is returned, not the array.
                    if (String.Compare(a.ElementStructureType, name, true) == 0)
                        return (a.ElementType as StructMember);

                    // When the element type does not match, only that element's definition is
                    // searched and its result is returned as is.
                    members = (a.ElementType as StructMember).Definition.Members;
                    return (FindStructMemberByName(members, name));
                }
                if (a.ElementType is PointerMember)
                {
                    PointerMember p = (a.ElementType as PointerMember);
                    // A match on the pointed-to type is wrapped in a new StructMember, so each
                    // call returns a different instance.
                    if (String.Compare(p.ObjectType.Name, name, true) == 0)
                        return (new StructMember(p.ObjectType, p.ParentStructure));

                    members = p.ObjectType.Members;
                    return (FindStructMemberByName(members, name));
                }
            }
            else if (member is StructMember)
            {
                StructMember s = (member as StructMember);
                return (FindStructMemberByName(s.Definition.Members, name));
            }

            return (null);
        }

        /// <summary>
        /// Finds the structure member anywhere within a member dictionary based on the
        /// names of the member.
        /// </summary>
        /// <param name="members">
        /// The members dictionary to search inside.
        /// </param>
        /// <param name="name">
        /// The name of the structure to find.
        /// </param>
        /// <returns>
        /// The member structure with the specified name if it exists, otherwise null.
        /// </returns>
        public static StructMember FindStructMemberByName(Dictionary<String, IMember> members, String name)
        {
            StructMember member = null;

            // A null name makes ContainsKey throw ArgumentNullException. Only a key naming an
            // array returns here; a key naming anything else falls through to the scan below.
            if (members.ContainsKey(name))
            {
                if (members[name] is ArrayMember)
                    return ((members[name] as ArrayMember).ElementType as StructMember);
            }

            // The first match in enumeration order wins, and later members are not searched.
            foreach (KeyValuePair<String, IMember> kvp in members)
            {
                member = FindStructMemberByName(kvp.Value, name);
                if (null != member)
                {
                    break;
                }
            }

            return (member);
        }
        #endregion // Struct Member.

        #region Pointer Member.
        /// <summary>
        /// Finds the pointer member anywhere within a member structure or array based on the
        /// names of the member.
        /// </summary>
        /// <param name="member">
        /// The member to search inside.
        /// </param>
        /// <param name="name">
        /// The name of the pointer to find.
        /// </param>
        /// <returns>
        /// The member pointer with the specified name if it exists, otherwise null.
        /// </returns>
        public static PointerMember FindPointerMemberByName(IMember member, String name)
        {
            if (member is ArrayMember)
            {
                ArrayMember a = (member as ArrayMember);
                // Unlike the structure search, arrays of structures are not descended into here.
                if (a.ElementType is PointerMember)
                {
                    PointerMember p = (a.ElementType as PointerMember);
                    if (String.Compare(p.ObjectType.Name, name, true) == 0)
                        return (p);

                    Dictionary<String, IMember> members = p.ObjectType.Members;
                    return (FindPointerMemberByName(members, name));
                }
            }
            else if (member is StructMember)
            {
                StructMember s = (member as StructMember);
                return (FindPointerMemberByName(s.Definition.Members, name));
            }

            return (null);
        }

        /// <summary>
        /// Finds the pointer member anywhere within a member dictionary based on the
        /// names of the member.
        /// </summary>
        /// <param name="members">
        /// The members dictionary to search inside.
        /// </param>
        /// <param name="name">
        /// The name of the pointer to find.
        /// </param>
        /// <returns>
        /// The member pointer with the specified name if it exists, otherwise null.
        /// </returns>
        public static PointerMember FindPointerMemberByName(Dictionary<String, IMember> members, String name)
        {
            PointerMember member = null;

            if (members.ContainsKey(name))
            {
                if (members[name] is ArrayMember)
                    return ((members[name] as ArrayMember).ElementType as PointerMember);
            }

            foreach (KeyValuePair<String, IMember> kvp in members)
            {
                member = FindPointerMemberByName(kvp.Value, name);
                if (null != member)
                {
                    break;
                }
            }

            return (member);
        }
        #endregion // Pointer Member.
    } // Member
}
