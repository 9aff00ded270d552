// Stand-in for the product's native converter pmconvert.dll, as libpmconvert.so. Strings are
// UTF-16 JSON both ways, as fpconvert.PDF declares them.
//   code 2: renders each page of source_path into target_dir as page<N>.<ext> (poppler, FreeImage)
//   code 3: makes one PDF at target_path from files, one page an image (FreeImage, cairo)
//   code 4: the CAD check, a plain stand-in (the real one needs a CAD engine): ret is true when
//           every file of the request is a PDF that opens and has a page.
// After each page or image the callback gets subcode 1 with the progress; it stops the work by
// returning -1. The answer {"ret": ...} is handed out for MarioRelease to free.
#include <FreeImage.h>
#include <cairo-pdf.h>
#include <cairo.h>
#include <codecvt>
#include <cstdlib>
#include <cstring>
#include <locale>
#include <nlohmann/json.hpp>
#include <poppler.h>
#include <string>

using json = nlohmann::json;

typedef int (*MarioCallback)(int code, int subcode, int taskid, const char16_t *wstr, void **outstr);

static std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t> g_conv;

static char16_t *Alloc(const std::u16string &s)
{
    char16_t *p = (char16_t *)calloc(s.size() + 1, sizeof(char16_t));
    memcpy(p, s.data(), s.size() * sizeof(char16_t));
    return p;
}

struct Task
{
    MarioCallback cb;
    int code;
    int taskid;

    // Returns false when the caller asked to stop.
    bool Report(int progress, const std::string &error, const std::string &file)
    {
        if (!cb)
            return true;
        json j = {{"progress", progress}, {"errorinfo", error}, {"errorcode", error.empty() ? 0 : 1}, {"errorfile", file}};
        std::u16string w = g_conv.from_bytes(j.dump());
        void *out = nullptr;
        return cb(code, 1, taskid, w.c_str(), &out) != -1;
    }
};

static PopplerDocument *OpenPdf(const std::string &path, const std::string &password, std::string &error)
{
    GError *err = nullptr;
    gchar *uri = g_filename_to_uri(path.c_str(), nullptr, &err);
    PopplerDocument *doc = uri ? poppler_document_new_from_file(uri, password.c_str(), &err) : nullptr;
    g_free(uri);
    if (!doc)
        error = err ? err->message : "cannot open " + path;
    if (err)
        g_error_free(err);
    return doc;
}

static bool PdfToImage(Task &task, const json &in)
{
    std::string src = in.value("source_path", ""), dir = in.value("target_dir", ""), error;
    std::string cmd = in.value("cmd", "pdf_to_png");
    std::string ext = cmd.substr(cmd.rfind('_') + 1);
    FREE_IMAGE_FORMAT fif = ext == "jpg" ? FIF_JPEG : ext == "bmp" ? FIF_BMP : ext == "tif" ? FIF_TIFF : ext == "gif" ? FIF_GIF : FIF_PNG;
    PopplerDocument *doc = OpenPdf(src, in.value("password", ""), error);
    if (!doc)
    {
        task.Report(0, error, src);
        return false;
    }
    int count = poppler_document_get_n_pages(doc);
    bool ok = count > 0;
    for (int i = 0; i < count && ok; i++)
    {
        PopplerPage *page = poppler_document_get_page(doc, i);
        double w, h, scale = 150.0 / 72.0;
        poppler_page_get_size(page, &w, &h);
        int pw = (int)(w * scale), ph = (int)(h * scale);
        cairo_surface_t *surface = cairo_image_surface_create(CAIRO_FORMAT_RGB24, pw, ph);
        cairo_t *cr = cairo_create(surface);
        cairo_set_source_rgb(cr, 1, 1, 1);
        cairo_paint(cr);
        cairo_scale(cr, scale, scale);
        poppler_page_render(page, cr);
        cairo_destroy(cr);
        cairo_surface_flush(surface);
        FIBITMAP *bmp32 = FreeImage_ConvertFromRawBits(cairo_image_surface_get_data(surface), pw, ph, cairo_image_surface_get_stride(surface), 32,
                                                       FI_RGBA_RED_MASK, FI_RGBA_GREEN_MASK, FI_RGBA_BLUE_MASK, TRUE);
        FIBITMAP *bmp24 = FreeImage_ConvertTo24Bits(bmp32);
        FIBITMAP *out = fif == FIF_GIF ? FreeImage_ColorQuantize(bmp24, FIQ_WUQUANT) : bmp24;
        std::string path = dir + "/page" + std::to_string(i + 1) + "." + ext;
        if (!FreeImage_Save(fif, out, path.c_str(), 0))
        {
            ok = false;
            task.Report((i + 1) * 100 / count, "cannot write " + path, path);
        }
        else
            ok = task.Report((i + 1) * 100 / count, "", "");
        if (out != bmp24)
            FreeImage_Unload(out);
        FreeImage_Unload(bmp24);
        FreeImage_Unload(bmp32);
        cairo_surface_destroy(surface);
        g_object_unref(page);
    }
    g_object_unref(doc);
    return ok;
}

static bool ImageToPdf(Task &task, const json &in)
{
    std::string target = in.value("target_path", "");
    const json files = in.value("files", json::array());
    cairo_surface_t *pdf = nullptr;
    bool ok = !files.empty();
    for (size_t i = 0; i < files.size() && ok; i++)
    {
        std::string path = files[i].value("path", "");
        FREE_IMAGE_FORMAT fif = FreeImage_GetFileType(path.c_str(), 0);
        FIBITMAP *img = fif == FIF_UNKNOWN ? nullptr : FreeImage_Load(fif, path.c_str(), 0);
        if (!img)
        {
            task.Report((int)(i * 100 / files.size()), "cannot read image " + path, path);
            ok = false;
            break;
        }
        FIBITMAP *bmp = FreeImage_ConvertTo32Bits(img);
        int w = FreeImage_GetWidth(bmp), h = FreeImage_GetHeight(bmp);
        cairo_surface_t *surface = cairo_image_surface_create(CAIRO_FORMAT_ARGB32, w, h);
        unsigned char *data = cairo_image_surface_get_data(surface);
        int stride = cairo_image_surface_get_stride(surface);
        // FreeImage rows run bottom-up; cairo wants them top-down with premultiplied alpha.
        FreeImage_ConvertToRawBits(data, bmp, stride, 32, FI_RGBA_RED_MASK, FI_RGBA_GREEN_MASK, FI_RGBA_BLUE_MASK, TRUE);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                unsigned char *p = data + y * stride + x * 4;
                for (int c = 0; c < 3; c++)
                    p[c] = (unsigned char)(p[c] * p[3] / 255);
            }
        cairo_surface_mark_dirty(surface);
        if (!pdf)
            pdf = cairo_pdf_surface_create(target.c_str(), w, h);
        else
            cairo_pdf_surface_set_size(pdf, w, h);
        cairo_t *cr = cairo_create(pdf);
        cairo_set_source_surface(cr, surface, 0, 0);
        cairo_paint(cr);
        cairo_show_page(cr);
        cairo_destroy(cr);
        cairo_surface_destroy(surface);
        FreeImage_Unload(bmp);
        FreeImage_Unload(img);
        ok = task.Report((int)((i + 1) * 100 / files.size()), "", "");
    }
    if (pdf)
    {
        cairo_surface_finish(pdf);
        ok = ok && cairo_surface_status(pdf) == CAIRO_STATUS_SUCCESS;
        cairo_surface_destroy(pdf);
    }
    return ok;
}

static bool PdfCanToCad(const json &in)
{
    const json files = in.value("files", json::array());
    for (const json &file : files)
    {
        std::string error;
        PopplerDocument *doc = OpenPdf(file.value("path", ""), in.value("password", json()).is_string() ? in["password"].get<std::string>() : "", error);
        if (!doc)
            return false;
        int count = poppler_document_get_n_pages(doc);
        g_object_unref(doc);
        if (count < 1)
            return false;
    }
    return !files.empty();
}

extern "C" int MarioFun(MarioCallback cb, int code, int taskid, const char16_t *instr, char16_t **outstr)
{
    Task task = {cb, code, taskid};
    bool ok = false;
    int ret = 0;
    try
    {
        json in = json::parse(g_conv.to_bytes(instr));
        if (code == 2)
            ok = PdfToImage(task, in);
        else if (code == 3)
            ok = ImageToPdf(task, in);
        else if (code == 4)
            ok = PdfCanToCad(in);
        else
            ret = 1;
    }
    catch (const std::exception &e)
    {
        task.Report(0, e.what(), "");
        ret = 1;
    }
    if (code != 4 && !ok)
        ret = 1;
    *outstr = Alloc(g_conv.from_bytes(json({{"ret", ok}}).dump()));
    return ret;
}

extern "C" int MarioRelease(char16_t **pstr)
{
    free(*pstr);
    *pstr = nullptr;
    return 0;
}
