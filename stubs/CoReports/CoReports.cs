// Plain stand-in for the commercial CoReports COM report renderer, which is not rebuilt here.
// It holds only the members PdfCreator calls. OpenForm needs the form file to exist but reads
// nothing from it; objects and layers are made on first use by name. PrintOut takes a copy of
// every object whose Text was set, and EndOption writes them to the path given to StartOption
// as a minimal PDF of "name: text" lines (Japanese CID font, UniJIS-UCS2-H, so pdftotext gives
// the text back). Layout, layers, visibility, fonts and the PDF security options are not
// rendered. AbortOption leaves no file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CoReportsU
{
    public static class CoReportsConstant
    {
        public enum CrOutputMediaType
        {
            cromediaPDF = 1,
        }

        public enum CrErrorCodes
        {
            crError_ERROR_SUCCESS = 0,
        }
    }

    public interface CrDraw
    {
        void set_OptionValue(int index, object value);
    }

    public class CrDrawClass : CrDraw
    {
        private readonly List<string> lines = new List<string>();
        private string outputPath;

        public int Flags { get; set; }

        public CoReportsCoreU.CrPrinter Printer { get; private set; }

        public void Initialize()
        {
            Printer = new CoReportsCoreU.CrPrinter();
        }

        /// <summary>PDF options (title, passwords, compression): not rendered.</summary>
        public void set_OptionValue(int index, object value)
        {
        }

        public int StartOption(int mediaType, string path)
        {
            outputPath = path;
            lines.Clear();
            return (int)CoReportsConstant.CrErrorCodes.crError_ERROR_SUCCESS;
        }

        public CrForm OpenForm(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("帳票フォームがありません。", path);
            }
            return new CrForm(this);
        }

        internal void Print(IEnumerable<CrObject> objects)
        {
            foreach (CrObject obj in objects)
            {
                string[] textLines = obj.Text.Replace("\r\n", "\n").Split('\n');
                lines.Add(obj.Name + ": " + textLines[0]);
                lines.AddRange(textLines.Skip(1).Select(l => "    " + l));
            }
        }

        public int EndOption()
        {
            File.WriteAllBytes(outputPath, PdfWriter.Write(lines));
            lines.Clear();
            return (int)CoReportsConstant.CrErrorCodes.crError_ERROR_SUCCESS;
        }

        public void AbortOption()
        {
            lines.Clear();
        }
    }

    public class CrForm
    {
        private readonly CrDrawClass draw;

        internal CrForm(CrDrawClass draw)
        {
            this.draw = draw;
            CrObjects = new CrObjects();
            CrLayers = new CrLayers();
        }

        public CrObjects CrObjects { get; private set; }

        public CrLayers CrLayers { get; private set; }

        public int PrintOut()
        {
            draw.Print(CrObjects.TextSet);
            return (int)CoReportsConstant.CrErrorCodes.crError_ERROR_SUCCESS;
        }

        public void Close()
        {
        }
    }

    public class CrObject
    {
        private string text;

        internal CrObject(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool Visible { get; set; }

        public string Text
        {
            get { return text ?? string.Empty; }
            set { text = value ?? string.Empty; }
        }

        internal bool IsTextSet { get { return text != null; } }
    }

    public class CrObjects
    {
        private readonly Dictionary<string, CrObject> objects = new Dictionary<string, CrObject>();
        private readonly List<CrObject> created = new List<CrObject>();

        public CrObject this[string name]
        {
            get
            {
                CrObject obj;
                if (!objects.TryGetValue(name, out obj))
                {
                    obj = new CrObject(name);
                    objects.Add(name, obj);
                    created.Add(obj);
                }
                return obj;
            }
        }

        internal IEnumerable<CrObject> TextSet
        {
            get { return created.Where(o => o.IsTextSet); }
        }
    }

    public class CrLayer
    {
        public bool VisibleAtPrint { get; set; }
    }

    public class CrLayers
    {
        private readonly Dictionary<string, CrLayer> layers = new Dictionary<string, CrLayer>();

        public CrLayer this[string name]
        {
            get
            {
                CrLayer layer;
                if (!layers.TryGetValue(name, out layer))
                {
                    layer = new CrLayer();
                    layers.Add(name, layer);
                }
                return layer;
            }
        }
    }

    /// <summary>Lines of text to a minimal PDF: A4 pages, one CID-keyed Japanese font.</summary>
    internal static class PdfWriter
    {
        private const int LinesPerPage = 88;

        public static byte[] Write(IList<string> lines)
        {
            List<string> objects = new List<string>();
            int pageCount = Math.Max(1, (lines.Count + LinesPerPage - 1) / LinesPerPage);
            // 1 Catalog, 2 Pages, 3 Type0 font, 4 CID font, 5 descriptor, then page and content pairs
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add("<< /Type /Pages /Count " + pageCount + " /Kids [" +
                string.Join(" ", Enumerable.Range(0, pageCount).Select(p => (6 + p * 2) + " 0 R")) + "] >>");
            objects.Add("<< /Type /Font /Subtype /Type0 /BaseFont /HeiseiMin-W3 /Encoding /UniJIS-UCS2-H /DescendantFonts [4 0 R] /ToUnicode " + (6 + pageCount * 2) + " 0 R >>");
            objects.Add("<< /Type /Font /Subtype /CIDFontType0 /BaseFont /HeiseiMin-W3 " +
                "/CIDSystemInfo << /Registry (Adobe) /Ordering (Japan1) /Supplement 2 >> /FontDescriptor 5 0 R /DW 1000 >>");
            objects.Add("<< /Type /FontDescriptor /FontName /HeiseiMin-W3 /Flags 6 /FontBBox [-123 -257 1001 910] " +
                "/ItalicAngle 0 /Ascent 723 /Descent -241 /CapHeight 709 /StemV 69 >>");
            for (int p = 0; p < pageCount; p++)
            {
                StringBuilder content = new StringBuilder("BT /F1 7 Tf 9 TL 20 820 Td\n");
                foreach (string line in lines.Skip(p * LinesPerPage).Take(LinesPerPage))
                {
                    content.Append('<');
                    foreach (byte b in Encoding.BigEndianUnicode.GetBytes(line)) content.Append(b.ToString("X2"));
                    content.Append("> Tj T*\n");
                }
                content.Append("ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (7 + p * 2) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }

            // ToUnicode: every UCS-2 code stands for itself, so text extraction gives back what was set
            StringBuilder cmap = new StringBuilder("/CIDInit /ProcSet findresource begin 12 dict begin begincmap\n" +
                "/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n/CMapName /Adobe-Identity-UCS def /CMapType 2 def\n" +
                "1 begincodespacerange <0000> <FFFF> endcodespacerange\n");
            for (int high = 0; high < 256; high += 64)
            {
                cmap.Append("64 beginbfrange\n");
                for (int h = high; h < high + 64; h++) cmap.AppendFormat("<{0:X2}00> <{0:X2}FF> <{0:X2}00>\n", h);
                cmap.Append("endbfrange\n");
            }
            cmap.Append("endcmap CMapName currentdict /CMap defineresource pop end end");
            objects.Add("<< /Length " + cmap.Length + " >>\nstream\n" + cmap + "\nendstream");

            // Every byte written is ASCII, so string lengths are byte offsets.
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}

namespace CoReportsCoreU
{
    public class CrPrinter
    {
        public int PrintScale { get; set; }

        public void SetFormSize(CoReportsU.CrForm form)
        {
        }
    }
}
