/*
 * Registers with AutoMapper's static Mapper one instance of every non-abstract Profile subclass
 * found in this assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Statistics.Server
{
    public static class AutoMapperConfiguration
    {
        public static void Install()
        {
            // Each profile type needs a parameterless constructor, or Activator.CreateInstance
            // throws.
            Mapper.Initialize(x => GetProfiles().ForEach(type => x.AddProfile(Activator.CreateInstance(type) as Profile)));
        }

        private static IEnumerable<Type> GetProfiles()
        {
            // Scans only this assembly, so profiles defined in other assemblies are not picked up.
            return from type in typeof(AutoMapperConfiguration).Assembly.GetTypes()
                where !type.IsAbstract && typeof(Profile).IsAssignableFrom(type)
                select type;
        }
    }
}
