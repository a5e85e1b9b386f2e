/*
 * Checks that AsciiExpansion.Expand writes '@', '%' and '#' in a path as a percent sign followed
 * by the character's two-digit hexadecimal ASCII code, and leaves a path without them unchanged.
 * It also checks that Collapse turns each expanded string back into its input exactly.
 */
using System;
using NUnit.Framework;
using LORVIVIO.SourceControl.Perforce.Util;

namespace LORVIVIO.SourceControl.Perforce.Test
{
    
    [TestFixture]
    public class TestAsciiExpansion
    {
        [Test]
        public void Test1()
        {
            String normal = "x:\\gta5\\test\\example.txt";
            // Each of these paths holds its special character twice, once in a folder name and
            // once in the file name, so the expected strings also check that every occurrence is
            // replaced, not only the first.
            String normalWithAt = "x:\\gta5\\assets\\export\\anim\\clip\\veh@\\veh@test.icd.zip";
            String normalWithPercent = "x:\\gta5\\assets\\export\\anim\\clip\\veh%\\veh%test.icd.zip";
            String normalWithHash = "x:\\gta5\\assets\\export\\anim\\clip\\veh#\\veh#test.icd.zip";
            String normalExpanded = AsciiExpansion.Expand(normal);
            String normalWithAtExpanded = AsciiExpansion.Expand(normalWithAt);
            String normalWithPercentExpanded = AsciiExpansion.Expand(normalWithPercent);
            String normalWithHashExpanded = AsciiExpansion.Expand(normalWithHash);

            Assert.AreEqual(normal, normalExpanded);
            Assert.AreEqual("x:\\gta5\\assets\\export\\anim\\clip\\veh%40\\veh%40test.icd.zip", normalWithAtExpanded);
            Assert.AreEqual("x:\\gta5\\assets\\export\\anim\\clip\\veh%25\\veh%25test.icd.zip", normalWithPercentExpanded);
            Assert.AreEqual("x:\\gta5\\assets\\export\\anim\\clip\\veh%23\\veh%23test.icd.zip", normalWithHashExpanded);

            Assert.AreEqual(normal, AsciiExpansion.Collapse(normalExpanded));
            Assert.AreEqual(normalWithAt, AsciiExpansion.Collapse(normalWithAtExpanded));
            Assert.AreEqual(normalWithPercent, AsciiExpansion.Collapse(normalWithPercentExpanded));
            Assert.AreEqual(normalWithHash, AsciiExpansion.Collapse(normalWithHashExpanded));
        }
    }

} // LORVIVIO.SourceControl.Perforce.Test namespace
