/*
 * Base for number controllers. It writes a list as one List element with a content tag and one
 * number per indented line, instead of an Item element per number. It reads that text back line by
 * line through MetaDeserializeString.
 */
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using LORVIVIO.TechArt.Collections;

namespace LORVIVIO.TechArt.Data
{
    public abstract class DataControllerNumerical<T>: DataControllerPrimitive<T>
    {
        protected DataControllerNumerical(T defaultValue) : base(defaultValue) { }

        #region MetaDeserialize

        internal override LockableList<T> MetaDeserializeCollection(XElement unparsed)
        {
            LockableList<T> list = new LockableList<T>();

            // Splitting on both line-break characters and dropping blank entries makes reading
            // independent of indentation and of CR LF versus LF line ends.
            string[] numbers = unparsed.Value.Split('\n', '\r').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();

            foreach (string number in numbers)
            {
                list.Add(this.MetaDeserializeString(number));
            }

            return list;
        }
        #endregion // MetaDeserialize

        #region MetaSerialize

        internal override XElement MetaSerializeCollection(LockableList<T> list, bool serializeDefaultValues, uint indentation)
        {
            string lineEnds = "\r\n";
            // Numbers sit one level deeper than indentation and the closing tag sits at
            // indentation. With indentation 1, numbers get four spaces and the closing line gets
            // two.
            for (int i = 0; i <= indentation; i++)
            {
                lineEnds += "  ";
            }

            string serializedCollection = lineEnds;

            // Serialize list
            serializedCollection += string.Join(lineEnds, list.Select(this.MetaSerializeString));
            
            // Cap the end
            serializedCollection += "\r\n";
            for (int i = 0; i < indentation; i++)
            {
                serializedCollection += "  ";
            }
            return XElement.Parse($"<List content=\"{this.MetaSerializeCollectionContentTag}\">{serializedCollection}</List>");
        }

        /// <summary>
        /// Returns the content tag to be serialized in <see cref="MetaSerializeCollection(LockableList{T}, bool, uint)"/>.
        /// </summary>
        protected abstract string MetaSerializeCollectionContentTag { get; }

        #endregion // MetaSerialize
    }
}
