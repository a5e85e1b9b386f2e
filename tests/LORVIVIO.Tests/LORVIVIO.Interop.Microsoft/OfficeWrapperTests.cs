/*
 * Drives the Excel, Word and Outlook wrappers, which COMWrapper builds by ProgId over host objects
 * in OfficeHosts, then checks the results on those host objects. Each test creates its own
 * application. The Outlook host keeps saved mail in a static Drafts list, so a mail is found by a
 * subject made unique with a temp file path. The last two tests cover failure paths: an unknown
 * ProgId, a host error passed through unchanged, and a call on a disposed wrapper.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using LORVIVIO.Interop.Microsoft.Office;
using LORVIVIO.Interop.Microsoft.Office.Excel;
using LORVIVIO.Interop.Microsoft.Office.Outlook;
using LORVIVIO.Interop.Microsoft.Office.Word;
using Xunit;

namespace LORVIVIO.Tests.InteropMicrosoft
{
    /// <summary>
    /// The Office wrappers driving the Office stand-ins (stubs/OfficeHosts), which COMWrapper
    /// makes by ProgId.
    /// </summary>
    public class OfficeWrapperTests
    {
        [Fact]
        public void Excel_NewWorkbookKeepsOnlyTheNamedSheetAndItsCells()
        {
            ExcelApplication excel = ExcelApplication.Create();
            // Adding with a name returns that sheet, and the workbook must then hold it alone.
            ExcelWorksheet sheet = excel.Workbooks.Add("Report");
            sheet.Range("A1").Value2 = "Name";
            sheet.Range("B2").Value2 = 42;

            // Office collections are 1-based, and sheets can be indexed by position or by name.
            ExcelWorksheets sheets = excel.Workbooks[1].Worksheets;
            Assert.Equal(1, sheets.Count);
            Assert.Equal("Report", sheets[1].Name);
            Assert.Equal("Name", sheets["Report"].Range("A1").Value2);
            // Value2 hands back the int that was stored, not a string.
            Assert.Equal(42, sheets[1].Range("B2").Value2);
        }

        [Fact]
        public void Word_AppendedTextKeepsItsStyleAndFormat()
        {
            WordApplication word = WordApplication.Create();
            WordDocument document = word.Documents.Add(true);
            WordStyle heading = document.Styles.Add("Heading", StyleType.Paragraph);
            // AppendLine ends the text with a newline and AppendText does not, so Body and end
            // share one paragraph.
            document.AppendLine("Title", heading);
            document.AppendText("Body", true, false, Alignment.Center);
            document.AppendLine(" end", false, true);

            Assert.Equal("Title" + Environment.NewLine + "Body end" + Environment.NewLine, document.Content.Text);
            // Range(0, 5) covers exactly Title. Style returns the host's style object, hence the
            // cast.
            Assert.Equal("Heading", ((OfficeHosts.Word.Style)document.Range(0, 5).Style).NameLocal);
            // With a two-character newline, Body starts at 7 and end at 11, so Range(7, 11) covers
            // Body.
            Range body = document.Range(document.Content.Text.IndexOf("Body"), document.Content.Text.IndexOf(" end"));
            Assert.True(body.Bold);
            Assert.False(body.Italic);
            Assert.Equal(Alignment.Center, body.Alignment);
            // With one argument the range runs to the end of the content, trailing newline
            // included.
            Range end = document.Range(document.Content.Text.IndexOf(" end"));
            Assert.Equal(" end" + Environment.NewLine, end.Text);
            Assert.True(end.Italic);

            word.Documents.Add(NewDocumentType.WebPage, false);
            Assert.Equal(2, word.Documents.Count);
            word.Quit();
        }

        [Fact]
        public void Outlook_MailIsSavedWithRecipientsAndAttachment()
        {
            // The temp file is both the attachment and part of the subject, and it is deleted in
            // finally.
            String log = Path.GetTempFileName();
            File.WriteAllText(log, "log line");
            try
            {
                using (LORVIVIO.Interop.Microsoft.Office.Outlook.IApplication outlook = OutlookApplication.Create())
                using (IMailItem mail = (IMailItem)COMWrapper.Wrap(outlook.CreateItem(OlItemType.olMailItem), typeof(IMailItem)))
                {
                    mail.Subject = "Application Log " + log;
                    // The entity in the HTML body must come back decoded in the plain Body.
                    mail.HTMLBody = "<p>It broke &amp; stopped</p>";
                    mail.Recipients.Add("author@example.com").Type = (int)OlMailRecipientType.olTo;
                    mail.Recipients.Add("team@example.com").Type = (int)OlMailRecipientType.olCC;
                    Assert.True(mail.Recipients.ResolveAll());
                    // The plain body It broke & stopped is 18 characters, so the position is 19,
                    // as asserted below.
                    mail.Attachments.Add(log, (int)OlAttachmentType.olByValue, mail.Body.Length + 1, "app.log");
                    mail.Save();
                    mail.Display(false);
                }

                // Drafts is static on the host, so the unique subject picks out this mail.
                OfficeHosts.Outlook.MailItem saved = OfficeHosts.Outlook.Application.Drafts.Single(m => m.Subject == "Application Log " + log);
                Assert.Equal("It broke & stopped", saved.Body);
                // Recipient types are stored as ints: olTo is 1 and olCC is 2.
                Assert.Equal(new[] { "author@example.com:1", "team@example.com:2" },
                    saved.Recipients.Cast<OfficeHosts.Outlook.Recipient>().Select(r => r.Name + ":" + r.Type));
                OfficeHosts.Outlook.Attachment attachment = saved.Attachments.Cast<OfficeHosts.Outlook.Attachment>().Single();
                Assert.Equal(new object[] { "app.log", 19, "log line" },
                    new object[] { attachment.DisplayName, attachment.Position, System.Text.Encoding.UTF8.GetString(attachment.Content) });
                Assert.True(saved.IsDisplayed);
            }
            finally
            {
                File.Delete(log);
            }
        }

        [Fact]
        public void CreateInstance_UnknownProgIdIsClassNotRegistered()
        {
            COMException ex = Assert.Throws<COMException>(
                () => COMWrapper.CreateInstance("NoSuchProgram.Application", typeof(LORVIVIO.Interop.Microsoft.Office.Outlook.IApplication)));
            // ErrorCode is a signed int. unchecked turns the constant above int.MaxValue into its
            // negative bit pattern for the comparison.
            Assert.Equal(unchecked((int)0x80040154), ex.ErrorCode);
        }

        [Fact]
        public void HostErrorsSurfaceAsThemselvesAndDisposedWrappersRefuseCalls()
        {
            ExcelApplication excel = ExcelApplication.Create();
            excel.Workbooks.Add("Only");
            // A host failure on a missing sheet name surfaces as the host's own COMException, not
            // a wrapper exception.
            Assert.Throws<COMException>(() => excel.Workbooks[1].Worksheets["Missing"]);

            LORVIVIO.Interop.Microsoft.Office.Outlook.IApplication outlook = OutlookApplication.Create();
            outlook.Dispose();
            // After Dispose the wrapper refuses calls with ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => outlook.CreateItem(OlItemType.olMailItem));
        }
    }
}
