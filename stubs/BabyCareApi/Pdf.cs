// Stand-in for the PrivaRo backend web API: makes the one-page text PDFs it serves (privacy
// statement, terms, information) from the reference data, with the standard Helvetica fonts, so no
// font file is needed.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BabyCareApi
{
    public static class Pdf
    {
        private const int WrapWidth = 85;

        /// <summary>
        /// A US Letter page with the title in bold and the paragraphs wrapped below it.
        /// </summary>
        public static byte[] TextDocument(string title, IEnumerable<string> paragraphs)
        {
            var content = new StringBuilder();
            content.Append("BT /F2 18 Tf 72 720 Td (").Append(Escape(title)).Append(") Tj ET\n");
            int y = 690;
            foreach (string paragraph in paragraphs ?? new string[0])
            {
                foreach (string line in Wrap(paragraph))
                {
                    content.Append("BT /F1 11 Tf 72 ").Append(y).Append(" Td (").Append(Escape(line)).Append(") Tj ET\n");
                    y -= 15;
                }
                y -= 9;
            }

            string stream = content.ToString();
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R /F2 5 0 R >> >> /Contents 6 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>",
                "<< /Length " + Encoding.Latin1.GetByteCount(stream) + " >>\nstream\n" + stream + "endstream",
            };

            var output = new MemoryStream();
            var offsets = new List<long>();
            Write(output, "%PDF-1.4\n");
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(output.Length);
                Write(output, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            long xref = output.Length;
            var table = new StringBuilder();
            table.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (long offset in offsets)
                table.Append(offset.ToString("D10")).Append(" 00000 n \n");
            table.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            Write(output, table.ToString());
            return output.ToArray();
        }

        private static IEnumerable<string> Wrap(string text)
        {
            var line = new StringBuilder();
            foreach (string word in (text ?? string.Empty).Split(' '))
            {
                if (line.Length > 0 && line.Length + 1 + word.Length > WrapWidth)
                {
                    yield return line.ToString();
                    line.Clear();
                }
                if (line.Length > 0)
                    line.Append(' ');
                line.Append(word);
            }
            if (line.Length > 0)
                yield return line.ToString();
        }

        private static string Escape(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }

        private static void Write(Stream output, string text)
        {
            byte[] bytes = Encoding.Latin1.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }
    }
}
