/*
 * Command-line demo that installs a PDF printer, sets and reads its paper size, tries to enable it
 * and prints the last error. It then opens the PDFs named by the first two arguments, appends the
 * second to the first and saves the result to the third path with an HTML export, printing every
 * call's return value.
 */
using System;
using System.Text;
using CDIntf;
using static CDIntfNet.CDintfDll;

if (args.Length < 3)
{
	Console.WriteLine("usage: dotnet run --project example -- first.pdf second.pdf out.pdf");
	return;
}
IntPtr printer = PDFDriverInit("Example PDF Printer"), first = IntPtr.Zero, second = IntPtr.Zero;
Console.WriteLine("PDFDriverInit: " + printer);
Console.WriteLine("SetPaperSize: " + SetPaperSize(printer, 9) + ", GetPaperSize: " + GetPaperSize(printer));
var msg = new StringBuilder(256);
Console.WriteLine("EnablePrinter: " + EnablePrinter(printer, "Company", "Code"));
GetLastErrorMsg(msg, msg.Capacity);
Console.WriteLine("GetLastErrorMsg: " + msg);
// Both handles start as IntPtr.Zero and receive the opened documents through ref.
Console.WriteLine("DocOpen: " + DocOpen(ref first, args[0], "") + ", " + DocOpen(ref second, args[1], ""));
Console.WriteLine("DocAppend: " + DocAppend(first, second));
Console.WriteLine("DocSave: " + DocSave(first, args[2]));
Console.WriteLine("DocConvertToHTML: " + DocConvertToHTML(first, args[2] + ".html", (uint)acHtmlExportOptions.acHtmlExportOptionsSinglePage));
Console.WriteLine("DocClose: " + DocClose(second) + ", " + DocClose(first));
PDFDriverEnd(printer);
