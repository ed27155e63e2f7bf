// Part of the stand-in for the fiscal document-printing libraries (the DANFE / DANFE NFC-e / DACTE /
// DAMDFE renderers of NFe.Danfe.*, CTe.Dacte.*, MDFe.Damdfe.* on FastReport), which no package
// registry serves: the plain page they all print, laid out once for the PDF file and the preview
// window, and the PDF writer (one A4 page, PDF 1.4, the standard Helvetica fonts, WinAnsi text).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Stubs.DFePrinting
{
    /// <summary>The printed form of one document or event: a title and lines of text.</summary>
    internal sealed class PrintedPage
    {
        public const float Width = 595f, Height = 842f, Margin = 40f;

        public PrintedPage(string pTitle, string pCaption)
        {
            Title = pTitle;
            Caption = pCaption;
        }

        /// <summary>The form's name, printed on top (DANFE, DACTE, …).</summary>
        public string Title { get; }
        /// <summary>What the preview window is called.</summary>
        public string Caption { get; }
        public List<PageLine> Lines { get; } = new List<PageLine>();
        /// <summary>A line at the foot of the page.</summary>
        public string Footer { get; set; }

        public void Text(string pText)
        {
            if (!string.IsNullOrWhiteSpace(pText)) Lines.Add(new PageLine(PageLineKind.Text, null, pText.Trim()));
        }

        public void Heading(string pText) => Lines.Add(new PageLine(PageLineKind.Heading, null, pText));

        /// <summary>A labelled value; nothing is printed for an empty value.</summary>
        public void Field(string pLabel, string pValue)
        {
            if (!string.IsNullOrWhiteSpace(pValue)) Lines.Add(new PageLine(PageLineKind.Field, pLabel, pValue.Trim()));
        }

        /// <summary>Places every line on the page, wrapping long ones; what does not fit is cut with a note.</summary>
        public List<PageItem> Layout()
        {
            var varItems = new List<PageItem>();
            float varY = Height - Margin - 14f;
            // The page carries only the title, rules and lines of text. The real forms also print
            // boxes and, for the DANFE, the access key as a barcode (the NFC-e has a QR code), and
            // nothing here draws either.
            varItems.Add(PageItem.Write(Margin, varY, 15f, true, Title));
            varY -= 8f;
            varItems.Add(PageItem.Rule(Margin, varY, Width - Margin));
            varY -= 14f;
            float varBottom = Margin + 24f;
            float varRight = Width - Margin;

            foreach (PageLine varLine in Lines)
            {
                var varLineItems = new List<PageItem>();
                float varLineY = varY;
                switch (varLine.Kind)
                {
                    case PageLineKind.Heading:
                        varLineY -= 6f;
                        varLineItems.Add(PageItem.Write(Margin, varLineY, 10.5f, true, varLine.Text.ToUpperInvariant()));
                        varLineItems.Add(PageItem.Rule(Margin, varLineY - 3f, varRight));
                        varLineY -= 14f;
                        break;
                    case PageLineKind.Text:
                        foreach (string varPart in Wrap(varLine.Text, 9f, false, varRight - Margin, varRight - Margin))
                        {
                            varLineItems.Add(PageItem.Write(Margin, varLineY, 9f, false, varPart));
                            varLineY -= 11.5f;
                        }
                        break;
                    default:
                        string varLabel = varLine.Label + ": ";
                        float varLabelWidth = Measure(varLabel, 9f, true) + 2f;
                        varLineItems.Add(PageItem.Write(Margin, varLineY, 9f, true, varLabel));
                        bool varFirst = true;
                        foreach (string varPart in Wrap(varLine.Text, 9f, false, varRight - Margin - varLabelWidth, varRight - Margin - 12f))
                        {
                            varLineItems.Add(PageItem.Write(varFirst ? Margin + varLabelWidth : Margin + 12f, varLineY, 9f, false, varPart));
                            varLineY -= 11.5f;
                            varFirst = false;
                        }
                        break;
                }
                // A line is placed whole or not at all: once it would pass the bottom margin, it
                // and every later line are dropped and this note is printed instead. The real
                // DANFE and DACTE renderers continue a long document on further sheets rather than
                // stopping at one.
                if (varLineY < varBottom)
                {
                    varItems.Add(PageItem.Write(Margin, varY - 4f, 8f, false, "(continua: o restante não cabe nesta página)"));
                    break;
                }
                varItems.AddRange(varLineItems);
                varY = varLineY;
            }
            if (!string.IsNullOrWhiteSpace(Footer)) varItems.Add(PageItem.Write(Margin, Margin, 7.5f, false, Footer));
            return varItems;
        }

        /// <summary>Splits the text at spaces (or anywhere, for a word longer than the line) to fit the widths.</summary>
        private static IEnumerable<string> Wrap(string pText, float pSize, bool pBold, float pFirstWidth, float pWidth)
        {
            float varWidth = pFirstWidth;
            string varRest = pText.Replace('\r', ' ').Replace('\n', ' ');
            while (varRest.Length > 0)
            {
                if (Measure(varRest, pSize, pBold) <= varWidth)
                {
                    yield return varRest;
                    yield break;
                }
                int varCut = 1;
                while (varCut < varRest.Length && Measure(varRest.Substring(0, varCut + 1), pSize, pBold) <= varWidth) varCut++;
                int varSpace = varRest.LastIndexOf(' ', varCut - 1, varCut);
                if (varSpace > 0 && varRest[varCut] != ' ') varCut = varSpace;
                yield return varRest.Substring(0, varCut).TrimEnd();
                varRest = varRest.Substring(varCut).TrimStart();
                varWidth = pWidth;
            }
        }

        // Advance widths of Helvetica and Helvetica-Bold for the printable ASCII characters (1/1000
        // of the size). An accented letter counts as its base letter; anything else as 556.
        private static readonly short[] _Widths =
        {
            278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278,
            556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556,
            1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778,
            667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556,
            333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
            556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584
        };

        private static readonly short[] _BoldWidths =
        {
            278, 333, 474, 556, 556, 889, 722, 238, 333, 333, 389, 584, 278, 333, 278, 278,
            556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 333, 333, 584, 584, 584, 611,
            975, 722, 722, 722, 722, 667, 611, 778, 722, 278, 556, 722, 611, 833, 722, 778,
            667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 333, 278, 333, 584, 556,
            333, 556, 611, 556, 611, 556, 333, 611, 611, 278, 278, 556, 278, 889, 611, 611,
            611, 611, 389, 556, 333, 611, 556, 778, 556, 556, 500, 389, 280, 389, 584
        };

        public static float Measure(string pText, float pSize, bool pBold)
        {
            short[] varTable = pBold ? _BoldWidths : _Widths;
            float varUnits = 0;
            foreach (char varChar in pText)
            {
                char varBase = varChar <= 126 ? varChar : varChar.ToString().Normalize(NormalizationForm.FormD)[0];
                varUnits += varBase >= 32 && varBase <= 126 ? varTable[varBase - 32] : 556;
            }
            return varUnits * pSize / 1000f;
        }

        /// <summary>Writes the page as a one-page PDF file.</summary>
        public void WritePdf(string pFile)
        {
            var varContent = new StringBuilder();
            foreach (PageItem varItem in Layout())
            {
                if (varItem.IsRule)
                {
                    varContent.AppendFormat(CultureInfo.InvariantCulture, "0.5 w {0:0.##} {1:0.##} m {2:0.##} {1:0.##} l S\n", varItem.X, varItem.Y, varItem.X2);
                }
                else
                {
                    varContent.AppendFormat(CultureInfo.InvariantCulture, "BT /{0} {1:0.##} Tf {2:0.##} {3:0.##} Td ({4}) Tj ET\n",
                        varItem.Bold ? "F2" : "F1", varItem.Size, varItem.X, varItem.Y, PdfString(varItem.Text));
                }
            }

            string varStream = varContent.ToString();
            var varObjects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R /F2 6 0 R >> >> /Contents 4 0 R >>",
                "<< /Length " + varStream.Length + " >>\nstream\n" + varStream + "endstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>",
                "<< /Title (" + PdfString(Caption) + ") /Producer (Stubs.DFePrinting) >>"
            };

            var varPdf = new StringBuilder("%PDF-1.4\n");
            var varOffsets = new List<int>();
            for (int i = 0; i < varObjects.Length; i++)
            {
                varOffsets.Add(varPdf.Length);
                varPdf.Append(i + 1).Append(" 0 obj\n").Append(varObjects[i]).Append("\nendobj\n");
            }
            int varXref = varPdf.Length;
            varPdf.Append("xref\n0 ").Append(varObjects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int varOffset in varOffsets) varPdf.Append(varOffset.ToString("D10")).Append(" 00000 n \n");
            varPdf.Append("trailer\n<< /Size ").Append(varObjects.Length + 1).Append(" /Root 1 0 R /Info 7 0 R >>\nstartxref\n")
                  .Append(varXref).Append("\n%%EOF\n");

            // Every character written is ASCII (text outside it is escaped), so offsets are byte offsets.
            File.WriteAllBytes(pFile, Encoding.ASCII.GetBytes(varPdf.ToString()));
        }

        /// <summary>A PDF literal string in WinAnsi: ASCII as is, other characters as octal escapes.</summary>
        private static string PdfString(string pText)
        {
            var varOut = new StringBuilder();
            foreach (char varChar in pText ?? string.Empty)
            {
                int varCode = WinAnsi(varChar);
                if (varCode == '(' || varCode == ')' || varCode == '\\') varOut.Append('\\').Append((char)varCode);
                else if (varCode >= 32 && varCode <= 126) varOut.Append((char)varCode);
                else varOut.Append('\\').Append(Convert.ToString(varCode, 8).PadLeft(3, '0'));
            }
            return varOut.ToString();
        }

        private static int WinAnsi(char pChar)
        {
            if (pChar < 0x80 || (pChar >= 0xA0 && pChar <= 0xFF)) return pChar < 32 ? ' ' : pChar;
            switch (pChar)
            {
                case '\u20AC': return 0x80;
                case '\u2018': return 0x91;
                case '\u2019': return 0x92;
                case '\u201C': return 0x93;
                case '\u201D': return 0x94;
                case '\u2022': return 0x95;
                case '\u2013': return 0x96;
                case '\u2014': return 0x97;
                case '\u2026': return 0x85;
                default: return '?';
            }
        }
    }

    internal enum PageLineKind { Heading, Field, Text }

    internal sealed class PageLine
    {
        public PageLine(PageLineKind pKind, string pLabel, string pText)
        {
            Kind = pKind;
            Label = pLabel;
            Text = pText;
        }

        public PageLineKind Kind { get; }
        public string Label { get; }
        public string Text { get; }
    }

    /// <summary>A run of text at a place on the page (points from the bottom left), or a horizontal rule.</summary>
    internal sealed class PageItem
    {
        public float X, Y, X2, Size;
        public bool Bold, IsRule;
        public string Text;

        public static PageItem Write(float pX, float pY, float pSize, bool pBold, string pText) =>
            new PageItem { X = pX, Y = pY, Size = pSize, Bold = pBold, Text = pText };

        public static PageItem Rule(float pX, float pY, float pX2) =>
            new PageItem { X = pX, Y = pY, X2 = pX2, IsRule = true };
    }
}
