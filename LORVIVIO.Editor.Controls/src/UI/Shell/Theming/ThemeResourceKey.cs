/*
 * A ResourceKey for one theme resource, either its brush or its colour. The static constructor
 * builds one key of each kind per ThemeResourceId, and the Get methods hand out those same
 * instances. A brush key equals only a brush key with the same id, and a colour key only a colour
 * key, so the two kinds never collide in a dictionary.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    public abstract class ThemeResourceKey : ResourceKey
    {
        private static readonly BrushThemeResourceKey[] _brushKeys;
        private static readonly ColourThemeResourceKey[] _colourKeys;

        static ThemeResourceKey()
        {
            // GetBrushKey and GetColourKey index these arrays by the id's numeric value. That
            // matches each id's position in GetValues only while ids run 0, 1, 2 and so on without
            // gaps.
            var ids = GetEnumValues<ThemeResourceId>();
            _brushKeys = new BrushThemeResourceKey[ids.Length];
            _colourKeys = new ColourThemeResourceKey[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                ThemeResourceId id = ids[i];
                _brushKeys[i] = new BrushThemeResourceKey(id);
                _colourKeys[i] = new ColourThemeResourceKey(id);
            }
        }

        private ThemeResourceKey(ThemeResourceId resourceId)
        {
            Id = resourceId;
        }

        public override Assembly Assembly => null;

        protected ThemeResourceId Id { get; }

        /// <summary>
        /// The id is cast to ushort and used as the index, so id 5 returns _brushKeys[5].
        /// </summary>
        public static ThemeResourceKey GetBrushKey(ThemeResourceId resourceId) => _brushKeys[(ushort)resourceId];

        public static ThemeResourceKey GetColourKey(ThemeResourceId resourceId) => _colourKeys[(ushort)resourceId];

        public static ResourceKey GetKey(ThemeResourceId resourceId, System.Type targetType)
        {
            // True when targetType is Brush or a type Brush derives from or implements, such as
            // object. A null type or any other type gives the colour key.
            if (targetType?.IsAssignableFrom(typeof(Brush)) == true)
            {
                return GetBrushKey(resourceId);
            }

            return GetColourKey(resourceId);
        }

        private static T[] GetEnumValues<T>()
        {
            // The round trip through object converts the Array that GetValues returns into a typed
            // enum array.
            return (T[])(object)System.Enum.GetValues(typeof(T));
        }

        private class BrushThemeResourceKey : ThemeResourceKey
        {
            public BrushThemeResourceKey(ThemeResourceId resourceId)
                : base(resourceId)
            {
            }

            public override bool Equals(object obj)
            {
                if (obj is BrushThemeResourceKey key)
                {
                    return Id == key.Id;
                }

                return false;
            }

            /// <summary>
            /// XOR with 0x10000 sets bit 16, which no ushort id uses. For id 3, the brush hash is
            /// 65539 and the colour hash is 3.
            /// </summary>
            public override int GetHashCode() => (ushort) Id ^ 0x10000;
        }

        private class ColourThemeResourceKey : ThemeResourceKey
        {
            public ColourThemeResourceKey(ThemeResourceId resourceId)
                : base(resourceId)
            {
            }

            public override bool Equals(object obj)
            {
                if (obj is ColourThemeResourceKey key)
                {
                    return Id == key.Id;
                }

                return false;
            }

            public override int GetHashCode() => (ushort)Id;
        }
    }
}
