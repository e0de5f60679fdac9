// Stand-in for cdintf500.dll, the native PDF printer-driver library that CDintfDll imports.
// It keeps printers and their settings in memory and hands PDF documents to qpdf.
// It prints, renders and signs nothing.
#include <qpdf/QPDF.hh>
#include <qpdf/QPDFPageDocumentHelper.hh>
#include <qpdf/QPDFPageObjectHelper.hh>
#include <qpdf/QPDFWriter.hh>
#include <codecvt>
#include <fstream>
#include <locale>
#include <map>
#define E extern "C"

struct Printer
{
	std::map<std::string, std::string> v;
	std::string lock;
};
struct Doc
{
	std::shared_ptr<QPDF> q;
	std::vector<std::shared_ptr<QPDF>> sources;
	int bits = 0, perm = 0, level = 0;
	bool linear = false;
	std::string owner, user;
};
static std::map<std::string, Printer> printers;
static std::map<void*, int> bookmarks;
static std::string err, def, prevDef;
static std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t> utf;

static int fail(const std::string& m)
{
	err = m;
	return 0;
}
static std::string u8(const char16_t* s) { return s ? utf.to_bytes(s) : ""; }
static std::string str(const char* s) { return s ? s : ""; }
static Printer* P(void* h)
{
	auto it = h ? printers.find(*(std::string*)h) : printers.end();
	return it != printers.end() ? &it->second : (fail("printer not installed"), nullptr);
}
static int set(void* h, const char* name, const std::string& v)
{
	Printer* p = P(h);
	return p ? (p->v[name] = v, 1) : 0;
}
static int seti(void* h, const char* name, int v) { return set(h, name, std::to_string(v)); }
E int GetPrinterParamInt(void* h, const char* name)
{
	Printer* p = P(h);
	return p && p->v.count(name) ? atoi(p->v[name].c_str()) : 0;
}
static int addPages(Printer& p, int n) { return p.v["PagesPrinted"] = std::to_string(atoi(p.v["PagesPrinted"].c_str()) + n), 1; }
template <class F> static int run(F f)
{
	try
	{
		return f();
	}
	catch (std::exception& e)
	{
		return fail(e.what());
	}
}
static Doc* D(void* h) { return h ? (Doc*)h : throw std::runtime_error("no document"); }
static std::vector<QPDFPageObjectHelper> pages(QPDF& q) { return QPDFPageDocumentHelper(q).getAllPages(); }

E void* DriverInit(const char* name)
{
	std::string n = str(name);
	return P(&n) ? new std::string(n) : nullptr;
}
E void DriverEnd(void* h) { delete (std::string*)h; }
E void* PDFDriverInit(const char* name)
{
	if (!name || !*name)
		return fail("no printer name"), nullptr;
	printers[name];
	return new std::string(name);
}
E void PDFDriverEnd(void* h)
{
	if (h)
		printers.erase(*(std::string*)h);
	DriverEnd(h);
}
E int SetPrinterParamStrW(void* h, const char* name, const char16_t* v) { return set(h, name, u8(v)); }
E int GetPrinterParamStrW(void* h, const char* name, char16_t* out, int n)
{
	Printer* p = P(h);
	if (!p || !p->v.count(name))
		return p ? fail(std::string("parameter not set: ") + name) : 0;
	std::u16string v = utf.from_bytes(p->v[name]).substr(0, n > 0 ? n - 1 : 0);
	std::copy(v.c_str(), v.c_str() + v.size() + 1, out);
	return 1;
}
E int SetPrinterParamInt(void* h, const char* name, int v) { return seti(h, name, v); }
#define SETTING(F, N) \
	E int Set##F(void* h, int v) { return seti(h, N, v); } \
	E int Get##F(void* h) { return GetPrinterParamInt(h, N); }
SETTING(PaperSize, "PaperSize")
SETTING(Orientation, "Orientation")
SETTING(Resolution, "Resolution")
SETTING(HorizontalMargin, "HorizontalMargin")
SETTING(VerticalMargin, "VerticalMargin")
SETTING(ImageOptions, "ImageOptions")
SETTING(PrinterLanguage, "PrinterLanguage")
SETTING(JPEGCompression, "JPEGCompression")
SETTING(JPegLevel, "JPEGLevel")
E void SetSimPostscript(void* h, int v) { seti(h, "SimPostscript", v); }
E int SetWatermark(void* h, const char* text, const char* font, int size, int orientation, int color, int x, int y, int fore)
{
	return set(h, "Watermark", str(text)) && set(h, "WatermarkFont", str(font)) && seti(h, "WatermarkFontSize", size)
		&& seti(h, "WatermarkOrientation", orientation) && seti(h, "WatermarkColor", color) && seti(h, "WatermarkXPos", x)
		&& seti(h, "WatermarkYPos", y) && seti(h, "WatermarkForeground", fore);
}
E int SetDocFilePropsW(void* h, const char16_t* title, long long options, const char16_t* dir, const char16_t* file)
{
	return set(h, "DocTitle", u8(title)) && set(h, "FileDir", u8(dir)) && set(h, "FileName", u8(file))
		&& set(h, "DocFileOptions", std::to_string(options));
}
E int SetDefaultConfig(void* h)
{
	Printer* p = P(h);
	return p ? (p->v.clear(), 1) : 0;
}
E int SetDefaultPrinter(void* h) { return P(h) ? (prevDef = def, def = *(std::string*)h, 1) : 0; }
E int RestoreDefaultPrinter(void* h)
{
	if (!P(h))
		return 0;
	return def != *(std::string*)h ? fail("printer is not the default") : (def = prevDef, 1);
}
E int EnablePrinter(void*, const char*, const char*) { return fail("licence refused"); }
E int SetLicenseKey(const char*, const char*) { return fail("licence refused"); }
E int CaptureEvents(void* h, int capture) { return seti(h, "CaptureEvents", capture != 0); }
E int SendMessagesTo(void* h, const char* cls) { return set(h, "WndClass", str(cls)); }
E void GetLastErrorMsg(char* out, int max)
{
	if (max > 0)
		out[err.copy(out, max - 1)] = 0;
}
E int LockW(void* h, const char16_t* name)
{
	Printer* p = P(h);
	if (p && !p->lock.empty() && p->lock != u8(name))
		return fail("printer locked as " + p->lock);
	return p ? (p->lock = u8(name), 1) : 0;
}
E int UnlockW(void* h, const char16_t* name, long long)
{
	Printer* p = P(h);
	if (p && (p->lock.empty() || p->lock != u8(name)))
		return fail("printer not locked as " + u8(name));
	return p ? (p->lock.clear(), 1) : 0;
}
E int SetBookmark(void* hDC, int parent, const char*)
{
	int& n = bookmarks[hDC];
	return parent < 0 || parent > n ? fail("no such parent bookmark") : ++n;
}
E int BatchConvertEx(void* h, const char* file)
{
	Printer* p = P(h);
	return p ? run([&] {
		QPDF q;
		q.processFile(str(file).c_str());
		return addPages(*p, pages(q).size());
	}) : 0;
}

E int DocOpenW(void** ph, const char16_t* file, const char* password)
{
	return run([&] {
		auto q = QPDF::create();
		q->processFile(u8(file).c_str(), password);
		*ph = new Doc{q};
		return 1;
	});
}
E int DocClose(void* h) { return h ? (delete (Doc*)h, 1) : fail("no document"); }
E int DocAppend(void* h, void* s)
{
	return run([&] {
		Doc *d = D(h), *src = D(s);
		QPDFPageDocumentHelper to(*d->q);
		for (auto& p : pages(*src->q))
			to.addPage(p, false);
		d->sources.push_back(src->q);
		return 1;
	});
}
E int DocMerge(void* h, void* s, int repeat, int above)
{
	return run([&] {
		Doc *d = D(h), *src = D(s);
		auto to = pages(*d->q), from = pages(*src->q);
		for (size_t i = 0; i < to.size() && !from.empty() && (repeat || i < from.size()); i++)
		{
			auto fx = d->q->copyForeignObject(from[i % from.size()].getFormXObjectForPage());
			auto res = to[i].getAttribute("/Resources", true);
			if (!res.isDictionary())
				to[i].getObjectHandle().replaceKey("/Resources", res = "<<>>"_qpdf);
			res.mergeResources("<</XObject<<>>>>"_qpdf);
			int n = 0;
			std::string name = res.getUniqueResourceName("/Fx", n);
			res.getKey("/XObject").replaceKey(name, fx);
			std::string draw = to[i].placeFormXObject(fx, name, to[i].getMediaBox().getArrayAsRectangle());
			if (above)
				to[i].addPageContents(QPDFObjectHandle::newStream(d->q.get(), "q\n"), true);
			to[i].addPageContents(QPDFObjectHandle::newStream(d->q.get(), above ? "Q\n" + draw : draw), !above);
		}
		d->sources.push_back(src->q);
		return 1;
	});
}
static int encrypt(void* h, const char* owner, const char* user, int perm, int bits)
{
	return run([&] {
		Doc* d = D(h);
		d->owner = str(owner), d->user = str(user), d->perm = perm, d->bits = bits;
		return 1;
	});
}
E int DocEncrypt(void* h, const char* owner, const char* user, int perm) { return encrypt(h, owner, user, perm, 40); }
E int DocEncrypt128(void* h, const char* owner, const char* user, int perm) { return encrypt(h, owner, user, perm, 128); }
E int DocLinearize(void* h)
{
	return run([&] { return D(h)->linear = true; });
}
E int DocOptimize(void* h, int level)
{
	return run([&] { return level < 0 || level > 3 ? fail("level not 0 to 3") : (D(h)->level = level, 1); });
}
E int DocSave(void* h, const char* file)
{
	return run([&] {
		Doc* d = D(h);
		QPDFWriter w(*d->q, str(file).c_str());
		int p = d->perm;
		if (d->bits == 40)
			w.setR2EncryptionParametersInsecure(d->user.c_str(), d->owner.c_str(), p & 4, p & 8, p & 16, p & 32);
		else if (d->bits)
			w.setR3EncryptionParametersInsecure(d->user.c_str(), d->owner.c_str(), true, p & 16, p & 8, p & 32, p & 32, p & 8, p & 4 ? qpdf_r3p_full : qpdf_r3p_none);
		w.setLinearization(d->linear);
		w.write();
		return 1;
	});
}
static int convert(void* h, const char* file, const char* kind, const std::string& values)
{
	return run([&] {
		Doc* d = D(h);
		std::ofstream out(str(file));
		int n = 0;
		for (auto& p : pages(*d->q))
		{
			auto b = p.getMediaBox().getArrayAsRectangle();
			out << kind << ' ' << ++n << ' ' << b.urx - b.llx << ' ' << b.ury - b.lly << ' ' << values << ' ' << d->level << '\n';
		}
		return out ? 1 : fail("cannot write " + str(file));
	});
}
E int DocConvertToHTML(void* h, const char* file, unsigned options) { return convert(h, file, "HTML", std::to_string(options)); }
E int DocConvertToRTF(void* h, const char* file, unsigned options, int useTab)
{
	return convert(h, file, "RTF", std::to_string(options) + ' ' + std::to_string(useTab));
}
E int DocConvertToJPEG(void* h, const char* file, unsigned resolution, unsigned level)
{
	return convert(h, file, "JPEG", std::to_string(resolution) + ' ' + std::to_string(level));
}
E int DocConvertToEXCEL(void* h, const char* file, unsigned options) { return convert(h, file, "EXCEL", std::to_string(options)); }
E int DocPrint(void* h, const char* printer, int start, int end, int copies)
{
	return run([&] {
		auto it = printers.find(str(printer));
		if (it == printers.end() || start < 1 || start > end || end > (int)pages(*D(h)->q).size() || copies < 1)
			return fail("printer not installed, or bad page range or copies");
		return addPages(it->second, (end - start + 1) * copies);
	});
}
E int DocDigitalSignature(void* h, const char* signedBy, const char*, const char* image, const char*, int page, int, int, int width, int height, int)
{
	return run([&] {
		if (str(signedBy).empty() || page < 1 || page > (int)pages(*D(h)->q).size() || width <= 0 || height <= 0)
			return fail("no signer, or page or size out of range");
		return str(image).empty() || std::ifstream(image) ? 1 : fail("image not found: " + str(image));
	});
}
