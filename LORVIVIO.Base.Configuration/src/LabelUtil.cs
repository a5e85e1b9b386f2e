/*
 * Maps a configuration string to a Label enum member by matching it against each member's
 * ConfigurationConstantAttribute constant, found through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LORVIVIO.Base.Configuration.Attributes;

namespace LORVIVIO.Base.Configuration
{
    public static class LabelUtil
    {

        public static Label LabelFromConfigurationString(string label)
        {
            // Reflection runs again on every call.
            IEnumerable<Label> desiredEnumValues = (Label[])Enum.GetValues(typeof(Label));
            foreach (Label enumValue in desiredEnumValues)
            {
                FieldInfo fi = typeof(Label).GetField(enumValue.ToString());
                ConfigurationConstantAttribute[] attributes =
                    fi.GetCustomAttributes(typeof(ConfigurationConstantAttribute), false)
                    as ConfigurationConstantAttribute[];

                // Members without the attribute cannot match.
                if (0 == attributes.Length)
                {
                    continue;
                }

                String psLabel = (attributes.Length > 0 ? attributes[0].Constant : "");
                // String.Compare is case-sensitive and culture-sensitive, and the first matching
                // member in enum order wins.
                if (0 == String.Compare(psLabel, label))
                    return (enumValue);
            }
            // Input that matches no constant gives Label.None.
            return (Label.None);
        }
    }

} // LORVIVIO.Base.Configuration namespace
