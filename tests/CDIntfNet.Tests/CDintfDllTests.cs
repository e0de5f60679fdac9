/*
 * Exercises the CDintfDll bindings with xUnit facts covering printer handles from PDFDriverInit
 * and DriverInit, stored parameters, the default printer, locks, bookmarks, page counting and
 * document open, append, merge, encrypt, linearize, convert and sign. Helpers write small PDFs to
 * temporary files, open and save them with asserting wrappers, and read strings and the last error
 * through sized StringBuilder buffers. Each fact installs printers under its own name, and several
 * facts check text lines that conversions write to files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using static CDIntfNet.CDintfDll;

namespace CDIntfNet.Tests
{
	public class CDintfDllTests
	{
		/// <summary>
		/// The size passed to GetLastErrorMsg includes room for a terminator, so Error(8) yields at
		/// most seven characters, as the "paramet" check expects.
		/// </summary>
		static string Error(int max = 256)
		{
			var sb = new StringBuilder(max);
			GetLastErrorMsg(sb, max);
			return sb.ToString();
		}

		/// <summary>
		/// Returns null whenever the lookup does not return 1, which lets facts assert that a
		/// parameter is absent.
		/// </summary>
		static string Str(IntPtr h, string name)
		{
			var sb = new StringBuilder(64);
			return GetPrinterParamStr(h, name, sb, 64) == 1 ? sb.ToString() : null;
		}

		// Writes a PDF of the given number of text pages, with a correct xref table.
		static string Pdf(int pages)
		{
			// Object 2 is an empty placeholder until the page list is known; pages refer to it as
			// parent and to object 3 as their font.
			var objs = new List<string> { "<</Type/Catalog/Pages 2 0 R>>", "", "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>" };
			string kids = "";
			for (int i = 1; i <= pages; i++)
			{
				string text = "BT /F1 24 Tf 72 700 Td (Page " + i + ") Tj ET";
				// Object numbers are list index plus one, so with three fixed objects the first
				// page becomes object 4 and its content stream object 5.
				kids += (objs.Count + 1) + " 0 R ";
				objs.Add("<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Resources<</Font<</F1 3 0 R>>>>/Contents " + (objs.Count + 2) + " 0 R>>");
				objs.Add("<</Length " + text.Length + ">>stream\n" + text + "\nendstream");
			}
			objs[1] = "<</Type/Pages/Kids[" + kids + "]/Count " + pages + ">>";
			string pdf = "%PDF-1.4\n", xref = "xref\n0 " + (objs.Count + 1) + "\n0000000000 65535 f \n";
			for (int i = 0; i < objs.Count; i++)
			{
				// The offset is taken before the object is appended; since all text is ASCII,
				// character counts equal the byte offsets the xref needs.
				xref += pdf.Length.ToString("D10") + " 00000 n \n";
				pdf += (i + 1) + " 0 obj\n" + objs[i] + "\nendobj\n";
			}
			string file = Path.GetTempFileName();
			// startxref uses the length of the body alone, which is exactly where the xref table
			// begins.
			File.WriteAllText(file, pdf + xref + "trailer\n<</Size " + (objs.Count + 1) + "/Root 1 0 R>>\nstartxref\n" + pdf.Length + "\n%%EOF\n");
			return file;
		}

		static IntPtr Open(string file, string password = "")
		{
			IntPtr h = IntPtr.Zero;
			Assert.Equal(1, DocOpen(ref h, file, password));
			return h;
		}

		static string Save(IntPtr h)
		{
			string file = Path.GetTempFileName();
			Assert.Equal(1, DocSave(h, file));
			return file;
		}

		[Fact]
		public void PrinterInterfaceInstallsOpensAndUninstalls()
		{
			// An empty printer name is expected to give no handle.
			Assert.Equal(IntPtr.Zero, PDFDriverInit(""));
			IntPtr h = PDFDriverInit("Iface");
			DriverEnd(DriverInit("Iface"));
			Assert.Equal(IntPtr.Zero, DriverInit("Missing"));
			Assert.Equal("printer not installed", Error());
			PDFDriverEnd(h);
			// After PDFDriverEnd the name can no longer be opened.
			Assert.Equal(IntPtr.Zero, DriverInit("Iface"));
		}

		[Fact]
		public void ParametersSettingsAndEventsAreStoredOnThePrinter()
		{
			// other is a second handle to the same printer, so values set through h must be
			// readable through it.
			IntPtr h = PDFDriverInit("Params"), other = DriverInit("Params");
			SetPrinterParamStr(h, "Author", "Résumé");
			SetPrinterParamInt(h, "Copies", 3);
			Assert.Equal("Résumé", Str(other, "Author"));
			Assert.Equal(3, GetPrinterParamInt(other, "Copies"));
			Assert.Null(Str(h, "Never"));
			Assert.Equal(0, GetPrinterParamInt(h, "Never"));
			Assert.Equal("paramet", Error(8));

			SetPaperSize(h, 9);
			SetJPegLevel(h, 7);
			SetWatermark(h, "Draft", "Arial", 48, 45, 255, 10, 20, true);
			SetDocFileProps(h, "Title", 5, "/tmp", "out.pdf");
			CaptureEvents(h, true);
			SendMessagesTo(h, "Window");
			Assert.Equal(9, GetPaperSize(h));
			Assert.Equal(7, GetPrinterParamInt(h, "JPEGLevel"));
			Assert.Equal("Arial", Str(h, "WatermarkFont"));
			Assert.Equal("out.pdf", Str(h, "FileName"));
			Assert.Equal(1, GetPrinterParamInt(h, "CaptureEvents"));
			Assert.Equal("Window", Str(h, "WndClass"));
			// Defaults bring the paper size back to 0 and drop string parameters such as Author.
			SetDefaultConfig(h);
			Assert.Equal(0, GetPaperSize(h));
			Assert.Null(Str(h, "Author"));
		}

		[Fact]
		public void DefaultPrinterIsRestoredOnlyFromTheDefault()
		{
			IntPtr a = PDFDriverInit("DefaultA"), b = PDFDriverInit("DefaultB");
			SetDefaultPrinter(a);
			Assert.Equal(1, SetDefaultPrinter(b));
			// While b is the default, restoring through a is refused; restoring through b succeeds
			// and afterwards a can restore too.
			Assert.Equal(0, RestoreDefaultPrinter(a));
			Assert.Equal(1, RestoreDefaultPrinter(b));
			Assert.Equal(1, RestoreDefaultPrinter(a));
		}

		[Fact]
		public void LicenceCallsAlwaysRefuse()
		{
			Assert.Equal(0, EnablePrinter(PDFDriverInit("Licence"), "Company", "Code"));
			Assert.False(SetLicenseKey("Company", "Code"));
			Assert.Equal("licence refused", Error());
		}

		[Fact]
		public void LockIsHeldByOneName()
		{
			IntPtr h = PDFDriverInit("Locks");
			Assert.Equal(1, Lock(h, "job1"));
			Assert.Equal(0, Lock(h, "job2"));
			Assert.Equal(0, Unlock(h, "job2", 1000));
			Assert.Equal(1, Unlock(h, "job1", 1000));
			Assert.Equal(0, Unlock(h, "job1", 1000));
		}

		[Fact]
		public void BookmarksAreNumberedPerDeviceContext()
		{
			Assert.Equal(1, SetBookmark((IntPtr)1, 0, "Chapter"));
			Assert.Equal(2, SetBookmark((IntPtr)1, 1, "Section"));
			// Level 3 skips a level under the level-1 entry, and device context 2 has no level-0
			// entry yet, so both return 0.
			Assert.Equal(0, SetBookmark((IntPtr)1, 3, "Orphan"));
			Assert.Equal(0, SetBookmark((IntPtr)2, 1, "Orphan"));
		}

		[Fact]
		public void BatchConvertAndDocPrintCountPrintedPages()
		{
			IntPtr h = PDFDriverInit("Pages"), doc = Open(Pdf(4));
			Assert.Equal(1, BatchConvertEx(h, Pdf(3)));
			Assert.Equal(0, BatchConvertEx(h, "/nonexistent.pdf"));
			Assert.Equal(1, DocPrint(doc, "Pages", 2, 4, 2));
			Assert.Equal(0, DocPrint(doc, "Missing", 1, 1, 1));
			Assert.Equal(0, DocPrint(doc, "Pages", 3, 2, 1));
			Assert.Equal(0, DocPrint(doc, "Pages", 1, 5, 1));
			// The batch adds 3 pages and pages 2 to 4 printed twice add 6, giving 9; failed calls
			// add nothing.
			Assert.Equal(9, GetPrinterParamInt(h, "PagesPrinted"));
		}

		[Fact]
		public void OpenRefusesMissingAndNonPdfFilesAndSaveUnwritableOnes()
		{
			IntPtr h = new IntPtr(7);
			Assert.Equal(0, DocOpen(ref h, "/nonexistent.pdf", ""));
			Assert.Equal(0, DocOpen(ref h, Path.GetTempFileName(), ""));
			// Failed opens leave the caller's handle unchanged.
			Assert.Equal(new IntPtr(7), h);
			Assert.Equal(0, DocSave(Open(Pdf(1)), "/nonexistent/out.pdf"));
		}

		[Fact]
		public void AppendAddsSourcePagesAfterSave()
		{
			IntPtr h = Open(Pdf(2)), src = Open(Pdf(3));
			Assert.Equal(1, DocAppend(h, src));
			DocClose(src);
			string file = Save(h);
			Assert.Equal(1, DocConvertToHTML(Open(file), file + ".html", 2));
			Assert.Equal("HTML 5 612 792 2 0", File.ReadAllLines(file + ".html")[4]);
		}

		[Fact]
		public void MergeDrawsSourcePagesAndRepeatsThemOnRequest()
		{
			foreach (bool repeat in new[] { false, true })
			{
				IntPtr h = Open(Pdf(3));
				Assert.Equal(1, DocMerge(h, Open(Pdf(1)), repeat, true));
				// Split yields one more piece than there are form XObjects: one form without
				// repeat, one for each of the 3 pages with it.
				Assert.Equal(repeat ? 4 : 2, File.ReadAllText(Save(h)).Split("/Subtype /Form").Length);
			}
		}

		[Fact]
		public void EncryptedSaveOpensOnlyWithAPassword()
		{
			foreach (int bits in new[] { 40, 128 })
			{
				IntPtr h = Open(Pdf(1)), none = IntPtr.Zero;
				Assert.Equal(1, bits == 40 ? DocEncrypt(h, "owner", "user", 4) : DocEncrypt128(h, "owner", "user", 4));
				string file = Save(h);
				// Revision 2 of the standard security handler matches 40-bit keys and revision 3
				// matches 128-bit keys.
				Assert.Contains(bits == 40 ? "/R 2" : "/R 3", File.ReadAllText(file));
				Open(file, "user");
				Open(file, "owner");
				Assert.Equal(0, DocOpen(ref none, file, ""));
			}
		}

		[Fact]
		public void LinearizedSaveIsLinearized()
		{
			IntPtr h = Open(Pdf(2));
			DocLinearize(h);
			Assert.Contains("/Linearized", File.ReadAllText(Save(h)));
		}

		[Fact]
		public void ConversionsListPagesWithTheirValuesAndOptimizeLevel()
		{
			IntPtr h = Open(Pdf(2));
			string file = Path.GetTempFileName();
			Assert.Equal(0, DocOptimize(h, 4));
			Assert.Equal(1, DocOptimize(h, 3));
			Assert.Equal(1, DocConvertToJPEG(h, file, 300, 7));
			// Each line lists page number, page size, the two conversion values and the optimize
			// level 3 accepted above; level 4 was refused.
			Assert.Equal("JPEG 2 612 792 300 7 3", File.ReadAllLines(file)[1]);
			Assert.Equal(1, DocConvertToRTF(h, file, 1, true));
			Assert.Equal("RTF 1 612 792 1 1 3", File.ReadAllLines(file)[0]);
			Assert.Equal(0, DocConvertToEXCEL(h, "/nonexistent/out.xls", 0));
		}

		[Fact]
		public void SignatureNeedsSignerPageSizeAndImage()
		{
			IntPtr h = Open(Pdf(2));
			// Only signer, page and image vary; page 3 lies beyond the two-page document.
			Func<string, int, string, int> sign = (by, page, image) => DocDigitalSignature(h, by, "Reason", image, "Here", page, 10, 10, 100, 50, 0);
			Assert.Equal(1, sign("Signer", 2, ""));
			Assert.Equal(0, sign("", 2, ""));
			Assert.Equal(0, sign("Signer", 3, ""));
			Assert.Equal(0, sign("Signer", 2, "/nonexistent.png"));
		}
	}
}
