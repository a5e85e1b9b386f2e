/*
 * Writes a small block of tokens through the ASCII tokenizer, then reopens the file through the
 * generic factory and reads the tokens back in the order they were written. Along the way it
 * checks case-sensitive and case-insensitive token checks, reading ints and hex values, and the
 * exception thrown on an unexpected token. The writer is saved and disposed before the reader
 * opens the same file.
 */
using System;
using System.IO;
using LORVIVIO.ManagedRage.File;
using Xunit;

namespace LORVIVIO.Tests.ManagedRage
{
    public class AsciiTokenizerTests
    {
        [Fact]
        public void WrittenFileIsReadBackTokenByToken()
        {
            string filename = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sva");
            try
            {
                AsciiTokenizer writer = TokenUtility.CreateTokenizedFile(filename, TokenizerType.ASCII) as AsciiTokenizer;
                writer.PutDelimiter("Shader {");
                writer.Indent(1);
                writer.StartLine();
                writer.Put("Count ", 0);
                writer.Put(3);
                writer.Put(1.5f);
                writer.Put("ff00ff00", 0);
                writer.Indent(-1);
                writer.StartLine();
                writer.PutDelimiter("}");
                writer.Save();
                // Dispose comes after Save, so the writer has let go of the file before the reader
                // below opens it.
                writer.Dispose();

                using (BaseTokenizer reader = TokenUtility.OpenTokenizedFile(filename))
                {
                    reader.MatchToken("Shader");
                    reader.GetDelimiter("{");
                    // The case-sensitive check fails on "count" and does not consume the token.
                    // The case-insensitive check with false also leaves it in place, which is why
                    // the case-sensitive "Count" check with true can still match it. That last
                    // check consumes it, so GetInt then reads 3.
                    Assert.False(reader.CheckToken("count", true));
                    Assert.True(reader.CheckIToken("count", false));
                    Assert.True(reader.CheckToken("Count", true));
                    Assert.Equal(3, reader.GetInt());
                    // Skips the 1.5 float token, so the next read lands on the hex text.
                    reader.IgnoreToken();
                    Assert.Equal(unchecked((int)0xff00ff00), reader.GetHexU32(true));
                    String token = "";
                    reader.GetToken(ref token, 16);
                    Assert.Equal("}", token);
                    // The closing brace was the last token written, so asking for another brace is
                    // expected to throw FormatException.
                    Assert.Throws<FormatException>(() => reader.MatchToken("{"));
                }
            }
            finally
            {
                File.Delete(filename);
            }
        }
    }
}
