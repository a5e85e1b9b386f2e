/*
 * Builds a widget bank the way the game does: CREATE and UpdateAddData packets go through a
 * processor with the slider, combo and matrix handlers registered. Each test gets a fresh bank
 * holding Gain, Samples, Mode and Transform. The round-trip tests save the bank and change every
 * value through ChangeEveryValue. They then restore it and require the values as created. Further
 * tests cover indexed paths, a combo whose stored value is shifted by an offset, and a combo item
 * past the declared count being refused.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using LitJson;
using ragCore;
using ragWidgets;
using Xunit;

namespace LORVIVIO.Tests.RagWidgets
{
    /// <summary>
    /// A bank built from the packets the game sends, saved and restored through the widgets' own
    /// XML and JSON serialisation.
    /// </summary>
    public class WidgetBankSerialisationTests
    {
        /// <summary>
        /// The bank's own widget id. Every CREATE packet names it as the parent, and the pipe maps
        /// it to _bank.
        /// </summary>
        private const uint BankId = 1;

        /// <summary>
        /// A minimal bank: a group widget with id BankId and title Lighting that serves as parent
        /// for the created widgets.
        /// </summary>
        private sealed class Bank : WidgetGroupBase
        {
            public Bank(BankPipe pipe)
                : base(pipe, BankId, "Lighting", null, true, Color.Empty, false)
            {
            }

            public override int GetWidgetTypeGUID()
            {
                // The type id is built from four characters with ComputeGUID, the same way the
                // packets' type ids are built.
                return ComputeGUID('b', 'a', 'n', 'k');
            }
        }

        private readonly BankPipe _pipe = new BankPipe();
        private readonly BankRemotePacketProcessor _processor = new BankRemotePacketProcessor();
        private readonly Bank _bank;

        public WidgetBankSerialisationTests()
        {
            // Registers the handlers the processor uses for these widget types. The bank is then
            // associated with the pipe, so CREATE packets naming BankId find their parent.
            WidgetSliderFloat.AddHandlers(_processor);
            WidgetSliderInt.AddHandlers(_processor);
            WidgetCombo.AddHandlers(_processor);
            WidgetMatrix44.AddHandlers(_processor);

            _bank = new Bank(_pipe);
            _pipe.Associate(BankId, _bank);

            // The value comes first, 0.25 as AssertValuesAsCreated expects, then three more floats
            // and a bool.
            Create(WidgetSliderFloat.GetStaticGUID(), 2, "Gain", p => { p.Write_float(0.25f); p.Write_float(0f); p.Write_float(1f); p.Write_float(0.05f); p.Write_bool(false); });
            // The integer slider's type id is built from characters here. Its first value, 4, is
            // the one AssertValuesAsCreated expects.
            Create(Widget.ComputeGUID('s', 'l', 's', '3'), 3, "Samples", p => { p.Write_s32(4); p.Write_s32(1); p.Write_s32(64); p.Write_s32(1); p.Write_bool(false); });
            // A byte of 1 becomes Mode's value, followed by a count of 3 and a third field of 0.
            // The three items are sent next.
            Create(Widget.ComputeGUID('c', 'o', 'u', '8'), 4, "Mode", p => { p.Write_u8(1); p.Write_s32(3); p.Write_s32(0); });
            string[] modes = { "Off", "Soft", "Hard" };
            for (int i = 0; i < modes.Length; i++)
            {
                // Each UpdateAddData packet adds one item at index i. The lambda runs inside Send
                // before the loop moves on, so it always sees the current i.
                Assert.True(Send(BankRemotePacket.EnumPacketType.UpdateAddData, Widget.ComputeGUID('c', 'o', 'u', '8'), 4, p => { p.Write_s32(i); p.Write_const_char(modes[i]); }));
            }
            // Indexes 0, 5, 10 and 15 are the ones divisible by 5, so the sixteen floats form an
            // identity matrix and row 3 is {0, 0, 0, 1}. Three more floats follow.
            Create(WidgetMatrix44.GetStaticGUID(), 5, "Transform", p =>
            {
                for (int i = 0; i < 16; i++)
                {
                    p.Write_float(i % 5 == 0 ? 1f : 0f);
                }
                p.Write_float(-10f); p.Write_float(10f); p.Write_float(0.1f);
            });
        }

        /// <summary>
        /// Writes the fields every CREATE packet shares (parent bank id, title, two null strings
        /// and a bool), then the values for that widget type.
        /// </summary>
        private void Create(int guid, uint id, string title, Action<BankRemotePacket> values)
        {
            Assert.True(Send(BankRemotePacket.EnumPacketType.CREATE, guid, id, p =>
            {
                p.Write_bkWidget(BankId);
                p.Write_const_char(title);
                p.Write_const_char(null);
                p.Write_const_char(null);
                p.Write_bool(false);
                values(p);
            }));
        }

        /// <summary>
        /// Builds one packet addressed to the widget id, lets the caller write its payload, and
        /// returns whether the processor accepted it. The error text is discarded here.
        /// </summary>
        private bool Send(BankRemotePacket.EnumPacketType command, int guid, uint id, Action<BankRemotePacket> values)
        {
            BankRemotePacket packet = new BankRemotePacket(_pipe);
            packet.Begin(command, guid, id);
            values(packet);
            string error;
            return _processor.Process(packet, out error);
        }

        /// <summary>
        /// FindFirstWidgetFromPath returns the first widget with that title, so these properties
        /// keep finding the original widgets even after a second Gain is created.
        /// </summary>
        private WidgetSliderFloat Gain { get { return (WidgetSliderFloat)_bank.FindFirstWidgetFromPath("Gain"); } }
        private WidgetSliderInt Samples { get { return (WidgetSliderInt)_bank.FindFirstWidgetFromPath("Samples"); } }
        private WidgetCombo Mode { get { return (WidgetCombo)_bank.FindFirstWidgetFromPath("Mode"); } }
        private WidgetMatrix44 Transform { get { return (WidgetMatrix44)_bank.FindFirstWidgetFromPath("Transform"); } }

        private void ChangeEveryValue()
        {
            Gain.Value = 0.75f;
            Samples.Value = 16;
            Mode.Value = 2;
            // Only row 3, column 0 changes, to 5, so a successful restore must bring row 3 back to
            // {0, 0, 0, 1}.
            float[][] matrix = Transform.Value;
            matrix[3][0] = 5f;
            Transform.Value = matrix;
        }

        private void AssertValuesAsCreated()
        {
            Assert.Equal(0.25f, Gain.Value);
            Assert.Equal(4, Samples.Value);
            Assert.Equal(1, Mode.Value);
            Assert.Equal(new float[] { 0f, 0f, 0f, 1f }, Transform.Value[3]);
        }

        [Fact]
        public void BankRoundTripsThroughXml()
        {
            StringWriter text = new StringWriter();
            using (XmlTextWriter writer = new XmlTextWriter(text))
            {
                writer.WriteStartElement("Widgets");
                // The bank writes its widgets inside a Widgets element, each as a Widget element
                // with a Path attribute that the restore loop reads.
                _bank.Serialize(writer, String.Empty);
                writer.WriteEndElement();
            }

            ChangeEveryValue();

            List<Widget> banks = new List<Widget> { _bank };
            using (XmlTextReader reader = new XmlTextReader(new StringReader(text.ToString())))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Widget")
                    {
                        // Each saved Widget element is matched back to its widget by Path within
                        // the bank list and restored from the reader's current position.
                        WidgetGroupBase.FindWidgetsFromPath(null, banks, reader["Path"])[0].DeSerialize(reader);
                    }
                }
            }

            AssertValuesAsCreated();
        }

        [Fact]
        public void BankRoundTripsThroughJson()
        {
            JsonData data = new JsonData();
            // SerializeToJSON reports success. The JSON text is kept so the restore reads a fresh
            // parse rather than the same object.
            Assert.True(_bank.SerializeToJSON(data));
            string json = data.ToJson();

            ChangeEveryValue();
            _bank.DeSerializeFromJSON(JsonMapper.ToObject(json));

            AssertValuesAsCreated();
        }

        [Fact]
        public void IndexedPathPicksTheNthWidgetOfThatTitle()
        {
            Create(WidgetSliderFloat.GetStaticGUID(), 6, "Gain", p => { p.Write_float(0.5f); p.Write_float(0f); p.Write_float(1f); p.Write_float(0.05f); p.Write_bool(false); });

            // Gain[2] selects the second widget titled Gain, counting from 1, so it finds the new
            // 0.5 slider.
            Assert.Equal(0.5f, ((WidgetSliderFloat)_bank.FindFirstWidgetFromPath("Gain[2]")).Value);
        }

        [Fact]
        public void ComboWithOffsetSelectsSavesAndResetsByItem()
        {
            int guid = Widget.ComputeGUID('c', 'o', 'u', '8');
            // With the third field set to 1, the sent value of 2 gives a default of Medium, Value
            // 1, as ResetToDefault shows below.
            Create(guid, 6, "Quality", p => { p.Write_u8(2); p.Write_s32(3); p.Write_s32(1); });
            string[] names = { "Low", "Medium", "High" };
            for (int i = 0; i < names.Length; i++)
            {
                Assert.True(Send(BankRemotePacket.EnumPacketType.UpdateAddData, guid, 6, p => { p.Write_s32(i); p.Write_const_char(names[i]); }));
            }
            WidgetCombo quality = (WidgetCombo)_bank.FindFirstWidgetFromPath("Quality");

            // Selecting by item name returns an empty string and sets Value to High's index, 2.
            Assert.Equal("", quality.ProcessCommand(new[] { "High" }));
            Assert.Equal(2, quality.Value);
            JsonData data = new JsonData();
            Assert.True(quality.SerializeToJSON(data));
            // JSON stores the item names rather than numbers, both for the current value and for
            // the default.
            Assert.Equal("High", (string)data["value"]);
            Assert.Equal("Medium", (string)data["default"]);

            // A name that is not among the items leaves Value unchanged at 2.
            quality.DeSerializeFromJSON(JsonMapper.ToObject("{\"value\":\"Ultra\"}"));
            Assert.Equal(2, quality.Value);
            quality.ResetToDefault();
            Assert.Equal(1, quality.Value);
        }

        [Fact]
        public void ComboItemOutsideItsCountIsRefused()
        {
            BankRemotePacket packet = new BankRemotePacket(_pipe);
            // Index 3 on Mode, which was created with a count of 3 and already holds items 0 to 2.
            packet.Begin(BankRemotePacket.EnumPacketType.UpdateAddData, Widget.ComputeGUID('c', 'o', 'u', '8'), 4);
            packet.Write_s32(3);
            packet.Write_const_char("Extra");

            string error;
            Assert.False(_processor.Process(packet, out error));
            Assert.Contains("out of range", error);
            // The refused packet adds no item.
            Assert.Equal(3, Mode.Items.Count);
        }
    }
}
