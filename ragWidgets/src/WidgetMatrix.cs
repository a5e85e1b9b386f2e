/*
 * Holds a float matrix for a remotely mirrored bank widget and moves it between the local value,
 * an XML attribute, JSON arrays and bank packets. A default copy is taken at construction, and
 * IsModified compares the value with it row by row. Local sets through Value push a CHANGED packet
 * to the remote side. Incoming CHANGED packets replace m_Value directly and only raise
 * OnValueChanged. Incoming CREATE packets build a WidgetMatrix44 through Create, associate it with
 * the packet id and attach it to the resolved parent.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;

using LitJson;

namespace ragWidgets
{
    /// <summary>
    /// Base for matrix widgets: a matrix of floats (rows of columns, its shape set by the type)
    /// whose elements share one minimum, maximum and step.
    /// </summary>
    public abstract class WidgetMatrix : ragCore.Widget
    {
        /// <summary>
        /// Matrix44 is the only value. Create maps every value to WidgetMatrix44, and Read always
        /// reads 4 by 4 whatever the type.
        /// </summary>
        protected enum EnumType
        {
            Matrix44
        };

        protected WidgetMatrix(ragCore.BankPipe pipe, uint id, string title, string memo, float[][] matrix, EnumType type, float min, float max, float step, Color fillColor, bool readOnly)
            : base(pipe, id, title, memo, fillColor, readOnly)
        {
            // Two separate copies, so later edits to the value never reach the default or the
            // caller's array.
            m_Value = Copy(matrix);
            m_DefaultValue = Copy(matrix);
            m_Mini = min;
            m_Maxi = max;
            m_Step = step;
        }

        #region Properties
        /// <summary>
        /// A copy of the matrix; setting a different one sends it to the remote side.
        /// </summary>
        public float[][] Value
        {
            get { return Copy(m_Value); }
            set
            {
                // Equal compares row by row, so assigning the same contents sends no packet and
                // raises no event.
                if (!Equal(m_Value, value))
                {
                    // m_Value is copied before UpdateRemote, because UpdateRemote sends whatever
                    // m_Value holds.
                    m_Value = Copy(value);
                    UpdateRemote();
                    OnValueChanged();
                }
            }
        }

        public float Minimum { get { return m_Mini; } }
        public float Maximum { get { return m_Maxi; } }
        public float Step { get { return m_Step; } }
        public override bool AllowPersist { get { return true; } }
        #endregion

        #region Serialization
        /// <summary>
        /// The elements row by row, separated by spaces, in the invariant culture.
        /// </summary>
        public override void Serialize(XmlTextWriter writer, string path)
        {
            if (SerializeStart(writer, ref path))
            {
                // The rows are flattened, so a 4x4 identity becomes sixteen numbers "1 0 0 0 0 1 0
                // 0 ...". The "r" round-trip format lets Single.Parse in DeSerialize give back the
                // same floats.
                writer.WriteAttributeString("Value", String.Join(" ", m_Value.SelectMany(row => row).Select(v => v.ToString("r", CultureInfo.InvariantCulture))));
                writer.WriteEndElement();
            }
        }

        public override void DeSerialize(XmlTextReader reader)
        {
            // RemoveEmptyEntries makes repeated spaces harmless. A missing attribute gives null
            // from the reader, and Split then throws NullReferenceException.
            float[] values = reader["Value"].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => Single.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            // Fill writes into the existing rows in order and stops when the values run out. Given
            // 10 numbers, the last 6 elements keep their old values, and numbers beyond 16 are
            // ignored. No packet is sent and no event is raised here.
            Fill(m_Value, values);
            DeSerializeShared();
        }

        /// <summary>
        /// The matrix as an array of rows; the default too when the value differs from it.
        /// </summary>
        public override bool SerializeToJSON(JsonData data)
        {
            // ToJson widens each float to double.
            data["value"] = ToJson(m_Value);
            // The default is written only when the value differs from it.
            if (IsModified())
            {
                data["default"] = ToJson(m_DefaultValue);
            }
            return true;
        }

        public override void DeSerializeFromJSON(JsonData data)
        {
            JsonData rows = data["value"];
            // The shape comes from the JSON, not from the widget type, so a ragged or differently
            // sized array is accepted as it is.
            float[][] matrix = new float[rows.Count][];
            for (int row = 0; row < rows.Count; row++)
            {
                matrix[row] = new float[rows[row].Count];
                for (int column = 0; column < rows[row].Count; column++)
                {
                    JsonData element = rows[row][column];
                    // LitJson holds whole numbers such as 1 as int, so both kinds are converted. A
                    // 1.5 stays double and is narrowed to float.
                    matrix[row][column] = (element.IsDouble ? (float)(double)element : (int)element);
                }
            }
            // Assigning through the setter means a real change reaches the remote side and raises
            // OnValueChanged.
            Value = matrix;
        }

        public override bool IsModified() { return !Equal(m_Value, m_DefaultValue); }
        /// <summary>
        /// The setter copies m_DefaultValue, so later edits never change the stored default.
        /// </summary>
        public override void ResetToDefault() { Value = m_DefaultValue; }
        #endregion

        #region Remote
        /// <summary>
        /// Sends every element, row by row.
        /// </summary>
        public override void UpdateRemote()
        {
            // The packet carries this widget's type GUID and id, then the elements row by row: 16
            // floats for a 4x4 matrix. The CHANGED branch of RemoteHandler reads them back in the
            // same order.
            ragCore.BankRemotePacket packet = new ragCore.BankRemotePacket(Pipe);
            packet.Begin(ragCore.BankRemotePacket.EnumPacketType.CHANGED, GetWidgetTypeGUID(), Id);
            foreach (float value in m_Value.SelectMany(row => row))
            {
                packet.Write_float(value);
            }
            packet.Send();
        }

        /// <summary>
        /// CREATE: parent, title, memo, colour, read-only flag, the elements row by row, minimum,
        /// maximum, step. CHANGED: the elements row by row.
        /// </summary>
        protected static bool RemoteHandler(ragCore.BankRemotePacket packet, out string errorMessage, EnumType type, int guid)
        {
            if (packet.BankCommand == ragCore.BankRemotePacket.EnumPacketType.CREATE)
            {
                packet.Begin();
                uint parent = packet.Read_bkWidget();
                string title = packet.Read_const_char();
                string memo = packet.Read_const_char();
                Color fillColor = DeserializeColor(packet.Read_const_char());
                bool readOnly = packet.Read_bool();
                // Fields must be read in exactly the order they were written. The matrix sits
                // between the read-only flag and the minimum.
                float[][] matrix = Read(packet, type);
                float min = packet.Read_float();
                float max = packet.Read_float();
                float step = packet.Read_float();
                packet.End();

                ragCore.Widget anyParent;
                // If the parent id has no local widget, errorMessage comes from RemoteToLocal and
                // nothing is created.
                if (packet.BankPipe.RemoteToLocal<ragCore.Widget>(parent, out anyParent, out errorMessage))
                {
                    WidgetMatrix widget = Create(packet.BankPipe, packet.Id, title, memo, matrix, type, min, max, step, fillColor, readOnly);
                    packet.BankPipe.Associate(packet.Id, widget);
                    anyParent.AddChild(widget);
                    return true;
                }
                return false;
            }
            if (packet.BankCommand == ragCore.BankRemotePacket.EnumPacketType.CHANGED)
            {
                WidgetMatrix widget;
                if (packet.BankPipe.RemoteToLocal<WidgetMatrix>(packet.Id, out widget, out errorMessage))
                {
                    packet.Begin();
                    // The field is assigned directly rather than through Value, so the remote
                    // change is not sent back by UpdateRemote.
                    widget.m_Value = Read(packet, type);
                    packet.End();
                    widget.OnValueChanged();
                    return true;
                }
                return false;
            }
            // Any other command goes to the shared base handler.
            return RemoteHandlerBase(packet, guid, out errorMessage);
        }
        #endregion

        #region Private Methods
        private static WidgetMatrix Create(ragCore.BankPipe pipe, uint id, string title, string memo, float[][] matrix, EnumType type, float min, float max, float step, Color fillColor, bool readOnly)
        {
            switch (type)
            {
                default:
                    return new WidgetMatrix44(pipe, id, title, memo, matrix, min, max, step, fillColor, readOnly);
            }
        }

        private static float[][] Read(ragCore.BankRemotePacket packet, EnumType type)
        {
            // The size is fixed at 4, and the type argument is not used.
            int size = 4;
            float[][] matrix = new float[size][];
            for (int row = 0; row < size; row++)
            {
                matrix[row] = new float[size];
                for (int column = 0; column < size; column++)
                {
                    matrix[row][column] = packet.Read_float();
                }
            }
            return matrix;
        }

        private static JsonData ToJson(float[][] matrix)
        {
            JsonData rows = new JsonData();
            rows.SetJsonType(JsonType.Array);
            foreach (float[] values in matrix)
            {
                JsonData row = new JsonData();
                row.SetJsonType(JsonType.Array);
                foreach (float value in values)
                {
                    row.Add((double)value);
                }
                rows.Add(row);
            }
            return rows;
        }

        private static void Fill(float[][] matrix, float[] values)
        {
            int index = 0;
            foreach (float[] row in matrix)
            {
                // The index check stops reading when the flat array is shorter than the matrix.
                for (int column = 0; column < row.Length && index < values.Length; column++)
                {
                    row[column] = values[index++];
                }
            }
        }

        private static float[][] Copy(float[][] matrix)
        {
            // Each row is cloned, so the result shares no arrays with its source. A null matrix or
            // a null row throws.
            return matrix.Select(row => (float[])row.Clone()).ToArray();
        }

        private static bool Equal(float[][] a, float[][] b)
        {
            // The row counts are checked first, because Zip stops at the shorter sequence. Rows of
            // different lengths make SequenceEqual false.
            return a.Length == b.Length && a.Zip(b, (x, y) => x.SequenceEqual(y)).All(same => same);
        }
        #endregion

        #region Fields
        /// <summary>
        /// m_DefaultValue is set only in the constructor. m_Value is replaced by the setter and by
        /// remote CHANGED packets, and is filled in place by DeSerialize.
        /// </summary>
        private float[][] m_Value, m_DefaultValue;
        private float m_Mini, m_Maxi, m_Step;
        #endregion
    }
}
