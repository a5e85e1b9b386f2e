/*
 * Attribute storing a texture template extension and its modifier flags. It derives a UHD variant
 * of the extension when the UHD flag is set; otherwise both extensions are equal.
 */
using System;
using System.IO;

namespace LORVIVIO.Platform.Attributes
{
    public class RagebuilderTextureTemplateAttribute : Attribute
    {
        public RagebuilderTextureTemplateAttribute(String extension, TextureTemplateModifiers modifiers = TextureTemplateModifiers.None)
        {
            TextureTemplateExtension = extension;
            TextureTemplateModifiers = modifiers;

            // With UHD set, "hd" is inserted before the final extension: for "tex.dds", ext is
            // ".dds" and basename is "tex", giving "texhd." and then "texhd.dds".
            if (TextureTemplateModifiers.HasFlag(TextureTemplateModifiers.UHD))
            {
                string ext = Path.GetExtension(TextureTemplateExtension);
                string basename = TextureTemplateExtension.Substring(0, TextureTemplateExtension.LastIndexOf(ext));
                string uhd_basename = string.Format("{0}hd.", basename);
                TextureTemplateUhdExtension = Path.ChangeExtension(uhd_basename, ext);
            }
            else
            {
                // Without UHD, the UHD extension is the same as the plain one.
                TextureTemplateUhdExtension = extension;
            }
        }

        public String TextureTemplateExtension
        {
            get;
            private set;
        }

        public String TextureTemplateUhdExtension
        {
            get;
            private set;
        }

        public TextureTemplateModifiers TextureTemplateModifiers
        {
            get;
            private set;
        }
    }
}
