/* Stands in for the pelvaTra scanning SDK (scanner_sdk_internal.dll) and its depth camera: plain software behind each entry point of SharedLibrary.cs that the program calls. */
#include <errno.h>
#include <float.h>
#include <math.h>
#include <pthread.h>
#include <setjmp.h>
#include <stdarg.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include <jpeglib.h>
#include <png.h>

enum { SDK_OK, SDK_NO_CONTEXT, SDK_DUPLICATED, SDK_ERROR, SDK_CAMERA_ERROR, SDK_CALCULATION_ERROR, SDK_DEVICE_NOT_FOUND,
	SDK_FILE_NOT_FOUND, SDK_NOT_INITIALIZED, SDK_INVALID_DIRECTORY, SDK_INVALID_DRAW_PARAMS = 0x200, SDK_LICENSE_ERROR = 0x300 };
enum { STAGE_NONE, STAGE_INITIALIZING, STAGE_CAPTURING, STAGE_SCANNING, STAGE_MESH_POSTPROCESSING, STAGE_FINISHED };
enum { EVENT_TRACKING_STABLE = 0x2, EVENT_KEYFRAMES_COUNT = 0x20, EVENT_COVERAGE = 0x80 };
enum { STOP_NONE, STOP_SAVE, STOP_DISCARD };

#define MESH_FILE "model_mesh.ply"
#define ONLINE_MESH_FILE "onlineMesh.ply"
#define DISPLAY_IMAGE_FILE "display_image.png"
#define TEXTURE_FILE "model_texture.jpg"
#define RESULT_INFO_FILE "result_information.json"
#define TEXTURE_SIZE 256
#define MAX_MODELS 16

typedef void (*EventHandler)(int event, void *data);
typedef void (*StageHandler)(int stage);
typedef void (*ProgressHandler)(int progress);
typedef void (*CalculationProgressHandler)(int bundleCode, int progress);
typedef void (*DrawHandler)(void);
typedef void (*CrashHandler)(const char *logs);

#pragma pack(push, 1)
typedef struct {
	const char *outputDirectory;
	int scanningMode;
	const char *calibrationDataDirectory;
	int eventsMask;
	EventHandler eventHandler;
	StageHandler stageHandler;
	ProgressHandler postprocessingProgressHandler;
	bool partialScan;
} ScanningParams;

typedef struct {
	ScanningParams baseParams;
	int colorStream;
	const char *imageDirectory;
	bool superresMesh;
	int grabbingFps;
	int keyframesRate;
} ScanningParamsExt;

typedef struct {
	bool drawInExternalWindow;
	DrawHandler drawHandler;
	int fitMode;
} DrawingParams;

typedef struct {
	int64_t validUntil;
	bool exists;
	bool valid;
} LicenseInfo;
#pragma pack(pop)

/* ---- errors and logging ---- */

static pthread_mutex_t log_mutex = PTHREAD_MUTEX_INITIALIZER;
static FILE *log_file;
static bool detailed_logs;
static char last_error[1024];
static CrashHandler crash_handler;

static void sdk_log(bool detail, const char *fmt, ...)
{
	char stamp[32];
	time_t now = time(NULL);
	struct tm tm;
	va_list ap;

	if (detail && !detailed_logs)
		return;
	pthread_mutex_lock(&log_mutex);
	if (log_file) {
		strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime_r(&now, &tm));
		fprintf(log_file, "%s [scanner_sdk] ", stamp);
		va_start(ap, fmt);
		vfprintf(log_file, fmt, ap);
		va_end(ap);
		fputc('\n', log_file);
		fflush(log_file);
	}
	pthread_mutex_unlock(&log_mutex);
}

static int fail(int status, const char *fmt, ...)
{
	char text[sizeof last_error];
	va_list ap;

	va_start(ap, fmt);
	vsnprintf(text, sizeof text, fmt, ap);
	va_end(ap);
	pthread_mutex_lock(&log_mutex);
	memcpy(last_error, text, sizeof text);
	pthread_mutex_unlock(&log_mutex);
	sdk_log(false, "Error %d: %s", status, text);
	return status;
}

/* ---- files ---- */

static int make_dirs(const char *dir)
{
	char path[4096];

	if (!dir || !*dir)
		return fail(SDK_INVALID_DIRECTORY, "No directory given");
	snprintf(path, sizeof path, "%s", dir);
	for (char *s = path + 1;; s++) {
		if (*s == '/' || !*s) {
			char c = *s;
			*s = 0;
			if (mkdir(path, 0775) && errno != EEXIST)
				return fail(SDK_INVALID_DIRECTORY, "Cannot create directory %s", path);
			if (!(*s = c))
				return SDK_OK;
		}
	}
}

static char *join(char *buf, size_t size, const char *dir, const char *name)
{
	snprintf(buf, size, "%s/%s", dir, name);
	return buf;
}

static int close_out(FILE *f, const char *path, bool bad)
{
	bad |= ferror(f) != 0;
	bad |= fclose(f) != 0;
	return bad ? fail(SDK_ERROR, "Cannot write %s", path) : SDK_OK;
}

static FILE *open_out(const char *path, const char *mode)
{
	FILE *f = path ? fopen(path, mode) : NULL;
	if (!f)
		fail(SDK_INVALID_DIRECTORY, "Cannot write %s", path ? path : "(null)");
	return f;
}

static int write_file(const char *path, const void *data, size_t size)
{
	FILE *f = open_out(path, "wb");
	return f ? close_out(f, path, fwrite(data, 1, size, f) != size) : SDK_INVALID_DIRECTORY;
}

static int copy_file(const char *src, const char *dst)
{
	char buf[65536];
	size_t n;
	bool bad = false;
	FILE *in = fopen(src, "rb"), *out;

	if (!in)
		return fail(SDK_FILE_NOT_FOUND, "Cannot open %s", src);
	if (!(out = open_out(dst, "wb"))) {
		fclose(in);
		return SDK_INVALID_DIRECTORY;
	}
	while ((n = fread(buf, 1, sizeof buf, in)) > 0)
		bad |= fwrite(buf, 1, n, out) != n;
	fclose(in);
	return close_out(out, dst, bad);
}

static bool has_ext(const char *path, const char *ext)
{
	const char *dot = strrchr(path, '.');
	return dot && !strcasecmp(dot, ext);
}

static void put16(FILE *f, unsigned v)
{
	fputc(v & 255, f);
	fputc(v >> 8 & 255, f);
}

static void put32(FILE *f, unsigned v)
{
	put16(f, v & 0xFFFF);
	put16(f, v >> 16);
}

/* ---- images: JPEG and PNG through libjpeg / libpng, MJPEG AVI written here ---- */

typedef struct {
	struct jpeg_error_mgr pub;
	jmp_buf jump;
} JpegError;

static void jpeg_fail(j_common_ptr c)
{
	longjmp(((JpegError *)c->err)->jump, 1);
}

static unsigned char *jpeg_encode(const unsigned char *rgb, int w, int h, unsigned long *size)
{
	struct jpeg_compress_struct c;
	JpegError e;
	unsigned char *out = NULL;

	*size = 0;
	c.err = jpeg_std_error(&e.pub);
	e.pub.error_exit = jpeg_fail;
	if (setjmp(e.jump)) {
		jpeg_destroy_compress(&c);
		free(out);
		return NULL;
	}
	jpeg_create_compress(&c);
	jpeg_mem_dest(&c, &out, size);
	c.image_width = w;
	c.image_height = h;
	c.input_components = 3;
	c.in_color_space = JCS_RGB;
	jpeg_set_defaults(&c);
	jpeg_set_quality(&c, 90, TRUE);
	jpeg_start_compress(&c, TRUE);
	while (c.next_scanline < c.image_height) {
		JSAMPROW row = (JSAMPROW)rgb + (size_t)c.next_scanline * w * 3;
		jpeg_write_scanlines(&c, &row, 1);
	}
	jpeg_finish_compress(&c);
	jpeg_destroy_compress(&c);
	return out;
}

static unsigned char *jpeg_decode(FILE *f, int *w, int *h)
{
	struct jpeg_decompress_struct d;
	JpegError e;
	unsigned char *volatile px = NULL;

	d.err = jpeg_std_error(&e.pub);
	e.pub.error_exit = jpeg_fail;
	if (setjmp(e.jump)) {
		jpeg_destroy_decompress(&d);
		free(px);
		return NULL;
	}
	jpeg_create_decompress(&d);
	jpeg_stdio_src(&d, f);
	jpeg_read_header(&d, TRUE);
	d.out_color_space = JCS_RGB;
	jpeg_start_decompress(&d);
	*w = d.output_width;
	*h = d.output_height;
	if (!(px = malloc((size_t)*w * *h * 3)))
		longjmp(e.jump, 1);
	while (d.output_scanline < d.output_height) {
		JSAMPROW row = px + (size_t)d.output_scanline * *w * 3;
		jpeg_read_scanlines(&d, &row, 1);
	}
	jpeg_finish_decompress(&d);
	jpeg_destroy_decompress(&d);
	return px;
}

static unsigned char *load_image(const char *path, int *w, int *h)
{
	unsigned char magic[4] = { 0 }, *px = NULL;
	FILE *f = path ? fopen(path, "rb") : NULL;

	if (!f) {
		fail(SDK_FILE_NOT_FOUND, "Cannot open image %s", path ? path : "(null)");
		return NULL;
	}
	if (fread(magic, 1, 4, f) == 4 && magic[0] == 0xFF && magic[1] == 0xD8) {
		rewind(f);
		px = jpeg_decode(f, w, h);
	} else if (!memcmp(magic, "\x89PNG", 4)) {
		png_image im;
		memset(&im, 0, sizeof im);
		im.version = PNG_IMAGE_VERSION;
		rewind(f);
		if (png_image_begin_read_from_stdio(&im, f)) {
			im.format = PNG_FORMAT_RGB;
			if ((px = malloc(PNG_IMAGE_SIZE(im))) && png_image_finish_read(&im, NULL, px, 0, NULL)) {
				*w = im.width;
				*h = im.height;
			} else {
				free(px);
				px = NULL;
			}
		}
		png_image_free(&im);
	}
	fclose(f);
	if (!px)
		fail(SDK_ERROR, "Cannot read image %s (JPEG or PNG expected)", path);
	return px;
}

static int save_avi(const char *path, unsigned char *const *jpegs, const unsigned long *sizes, int count, int w, int h, int fps)
{
	unsigned movi = 4, largest = 0, offset = 4;
	FILE *f;

	for (int i = 0; i < count; i++) {
		movi += 8 + (sizes[i] + 1) / 2 * 2;
		largest = sizes[i] > largest ? sizes[i] : largest;
	}
	if (!(f = open_out(path, "wb")))
		return SDK_INVALID_DIRECTORY;
	fwrite("RIFF", 1, 4, f);
	put32(f, 4 + 200 + 8 + movi + 8 + 16 * count);
	fwrite("AVI LIST", 1, 8, f);
	put32(f, 192);
	fwrite("hdrlavih", 1, 8, f);
	put32(f, 56);
	unsigned avih[14] = { 1000000 / fps, largest * fps, 0, 0x10, count, 0, 1, largest, w, h, 0, 0, 0, 0 };
	for (int i = 0; i < 14; i++)
		put32(f, avih[i]);
	fwrite("LIST", 1, 4, f);
	put32(f, 116);
	fwrite("strlstrh", 1, 8, f);
	put32(f, 56);
	fwrite("vidsMJPG", 1, 8, f);
	unsigned strh[10] = { 0, 0, 0, 1, fps, 0, count, largest, 0xFFFFFFFF, 0 };
	for (int i = 0; i < 10; i++)
		put32(f, strh[i]);
	put32(f, 0);
	put16(f, w);
	put16(f, h);
	fwrite("strf", 1, 4, f);
	put32(f, 40);
	put32(f, 40);
	put32(f, w);
	put32(f, h);
	put16(f, 1);
	put16(f, 24);
	fwrite("MJPG", 1, 4, f);
	put32(f, w * h * 3);
	for (int i = 0; i < 4; i++)
		put32(f, 0);
	fwrite("LIST", 1, 4, f);
	put32(f, movi);
	fwrite("movi", 1, 4, f);
	for (int i = 0; i < count; i++) {
		fwrite("00dc", 1, 4, f);
		put32(f, sizes[i]);
		fwrite(jpegs[i], 1, sizes[i], f);
		if (sizes[i] & 1)
			fputc(0, f);
	}
	fwrite("idx1", 1, 4, f);
	put32(f, 16 * count);
	for (int i = 0; i < count; i++) {
		fwrite("00dc", 1, 4, f);
		put32(f, 0x10);
		put32(f, offset);
		put32(f, sizes[i]);
		offset += 8 + (sizes[i] + 1) / 2 * 2;
	}
	return close_out(f, path, false);
}

static int save_image(const char *path, unsigned char *rgb, int w, int h)
{
	unsigned long size;
	unsigned char *jpeg;
	int status;

	if (!path)
		return fail(SDK_INVALID_DIRECTORY, "No output file given");
	if (has_ext(path, ".png")) {
		png_image im;
		memset(&im, 0, sizeof im);
		im.version = PNG_IMAGE_VERSION;
		im.width = w;
		im.height = h;
		im.format = PNG_FORMAT_RGB;
		return png_image_write_to_file(&im, path, 0, rgb, 0, NULL) ? SDK_OK : fail(SDK_ERROR, "Cannot write %s", path);
	}
	jpeg = jpeg_encode(rgb, w, h, &size);
	status = jpeg ? write_file(path, jpeg, size) : fail(SDK_ERROR, "Cannot encode %s", path);
	free(jpeg);
	return status;
}

/* ---- meshes: ASCII PLY in; PLY, OBJ, VRML and ASCII FBX out ---- */

typedef struct {
	int nv, nt;
	float *v, *uv;
	int *t;
	char tex[256];
} Mesh;

typedef struct {
	char name[32];
	int count, np;
	char prop[16][32];
	bool list[16];
} PlyElement;

static void mesh_free(Mesh *m)
{
	free(m->v);
	free(m->uv);
	free(m->t);
	memset(m, 0, sizeof *m);
}

static int vertex_slot(const char *prop)
{
	static const char *names[] = { "x", "y", "z", "s", "t", "u", "v", "texture_u", "texture_v" };
	static const int slots[] = { 0, 1, 2, 3, 4, 3, 4, 3, 4 };
	for (int i = 0; i < 9; i++)
		if (!strcmp(prop, names[i]))
			return slots[i];
	return -1;
}

static int ply_load(const char *path, Mesh *m)
{
	PlyElement el[8];
	char line[512], a[32], b[32], c[32], d[32];
	int ne = 0, n, cap = 0, poly[64];
	bool ascii = false, header = false, bad = false;
	FILE *f = path ? fopen(path, "r") : NULL;

	memset(m, 0, sizeof *m);
	if (!f)
		return fail(SDK_FILE_NOT_FOUND, "Cannot open %s", path ? path : "(null)");
	if (!fgets(line, sizeof line, f) || strncmp(line, "ply", 3)) {
		fclose(f);
		return fail(SDK_ERROR, "%s is not a PLY file", path);
	}
	while (!header && fgets(line, sizeof line, f)) {
		if (!strncmp(line, "end_header", 10))
			header = true;
		else if (sscanf(line, "format %31s", a) == 1)
			ascii = !strcmp(a, "ascii");
		else if (sscanf(line, "comment TextureFile %255s", m->tex) == 1)
			continue;
		else if (sscanf(line, "element %31s %d", a, &n) == 2 && ne < 8 && n >= 0) {
			memset(&el[ne], 0, sizeof el[ne]);
			snprintf(el[ne].name, sizeof el[ne].name, "%s", a);
			el[ne++].count = n;
		} else if (ne && el[ne - 1].np < 16 && sscanf(line, "property %31s %31s %31s %31s", a, b, c, d) >= 2) {
			PlyElement *e = &el[ne - 1];
			e->list[e->np] = !strcmp(a, "list");
			snprintf(e->prop[e->np], sizeof e->prop[0], "%s", e->list[e->np] ? d : b);
			e->np++;
		}
	}
	if (!ascii || !header) {
		fclose(f);
		return fail(SDK_ERROR, "%s is not an ASCII PLY file", path);
	}
	for (int i = 0; i < ne && !bad; i++) {
		PlyElement *e = &el[i];
		bool vertex = !strcmp(e->name, "vertex"), face = !strcmp(e->name, "face");
		int slot[16];
		if (vertex) {
			m->nv = e->count;
			m->v = calloc((size_t)e->count * 3 + 1, sizeof(float));
		}
		for (int p = 0; p < e->np; p++) {
			slot[p] = vertex ? vertex_slot(e->prop[p]) : -1;
			if (slot[p] >= 3 && !m->uv)
				m->uv = calloc((size_t)e->count * 2 + 1, sizeof(float));
		}
		for (int row = 0; row < e->count && !bad; row++)
			for (int p = 0; p < e->np && !bad; p++) {
				int count = 1;
				double value;
				bool indices = face && e->list[p] && (!strcmp(e->prop[p], "vertex_indices") || !strcmp(e->prop[p], "vertex_index"));
				if (e->list[p] && fscanf(f, "%d", &count) != 1)
					bad = true;
				for (int j = 0; j < count && !bad; j++) {
					if (fscanf(f, "%lf", &value) != 1)
						bad = true;
					else if (slot[p] >= 0 && slot[p] < 3)
						m->v[row * 3 + slot[p]] = value;
					else if (slot[p] >= 3)
						m->uv[row * 2 + slot[p] - 3] = value;
					else if (indices && j < 64)
						poly[j] = (int)value;
				}
				for (int j = 2; indices && !bad && j < count && j < 64; j++) {
					if (m->nt == cap)
						m->t = realloc(m->t, (size_t)(cap = cap ? cap * 2 : 1024) * 3 * sizeof(int));
					m->t[m->nt * 3] = poly[0];
					m->t[m->nt * 3 + 1] = poly[j - 1];
					m->t[m->nt++ * 3 + 2] = poly[j];
				}
			}
	}
	fclose(f);
	for (int i = 0; i < m->nt * 3 && !bad; i++)
		bad = m->t[i] < 0 || m->t[i] >= m->nv;
	if (bad || !m->v) {
		mesh_free(m);
		return fail(SDK_ERROR, "Malformed PLY file %s", path);
	}
	return SDK_OK;
}

static const char *texture_name(const Mesh *m)
{
	const char *slash = strrchr(m->tex, '/');
	return slash ? slash + 1 : m->tex;
}

static int ply_save(const char *path, const Mesh *m)
{
	FILE *f = open_out(path, "w");

	if (!f)
		return SDK_INVALID_DIRECTORY;
	fprintf(f, "ply\nformat ascii 1.0\n");
	if (m->tex[0])
		fprintf(f, "comment TextureFile %s\n", texture_name(m));
	fprintf(f, "element vertex %d\nproperty float x\nproperty float y\nproperty float z\n", m->nv);
	if (m->uv)
		fprintf(f, "property float s\nproperty float t\n");
	fprintf(f, "element face %d\nproperty list uchar int vertex_indices\nend_header\n", m->nt);
	for (int i = 0; i < m->nv; i++) {
		fprintf(f, "%g %g %g", m->v[i * 3], m->v[i * 3 + 1], m->v[i * 3 + 2]);
		if (m->uv)
			fprintf(f, " %g %g", m->uv[i * 2], m->uv[i * 2 + 1]);
		fputc('\n', f);
	}
	for (int i = 0; i < m->nt; i++)
		fprintf(f, "3 %d %d %d\n", m->t[i * 3], m->t[i * 3 + 1], m->t[i * 3 + 2]);
	return close_out(f, path, false);
}

static int obj_save(const char *path, const Mesh *m)
{
	bool textured = m->uv && m->tex[0];
	FILE *f;

	if (textured) {
		char mtl[4096];
		const char *dot = strrchr(path, '.'), *slash = strrchr(path, '/');
		int stem = dot && (!slash || dot > slash) ? (int)(dot - path) : (int)strlen(path);
		snprintf(mtl, sizeof mtl, "%.*s.mtl", stem, path);
		if (!(f = open_out(mtl, "w")))
			return SDK_INVALID_DIRECTORY;
		fprintf(f, "newmtl model\nKa 1 1 1\nKd 1 1 1\nmap_Kd %s\n", texture_name(m));
		if (close_out(f, mtl, false))
			return SDK_ERROR;
		slash = strrchr(mtl, '/');
		if (!(f = open_out(path, "w")))
			return SDK_INVALID_DIRECTORY;
		fprintf(f, "mtllib %s\nusemtl model\n", slash ? slash + 1 : mtl);
	} else if (!(f = open_out(path, "w")))
		return SDK_INVALID_DIRECTORY;
	for (int i = 0; i < m->nv; i++)
		fprintf(f, "v %g %g %g\n", m->v[i * 3], m->v[i * 3 + 1], m->v[i * 3 + 2]);
	for (int i = 0; m->uv && i < m->nv; i++)
		fprintf(f, "vt %g %g\n", m->uv[i * 2], m->uv[i * 2 + 1]);
	for (int i = 0; i < m->nt; i++) {
		const int *t = m->t + i * 3;
		if (m->uv)
			fprintf(f, "f %d/%d %d/%d %d/%d\n", t[0] + 1, t[0] + 1, t[1] + 1, t[1] + 1, t[2] + 1, t[2] + 1);
		else
			fprintf(f, "f %d %d %d\n", t[0] + 1, t[1] + 1, t[2] + 1);
	}
	return close_out(f, path, false);
}

static int wrl_save(const char *path, const Mesh *m)
{
	FILE *f = open_out(path, "w");

	if (!f)
		return SDK_INVALID_DIRECTORY;
	fprintf(f, "#VRML V2.0 utf8\nShape {\n appearance Appearance {\n  material Material { }\n");
	if (m->uv && m->tex[0])
		fprintf(f, "  texture ImageTexture { url \"%s\" }\n", texture_name(m));
	fprintf(f, " }\n geometry IndexedFaceSet {\n  coord Coordinate { point [\n");
	for (int i = 0; i < m->nv; i++)
		fprintf(f, "   %g %g %g,\n", m->v[i * 3], m->v[i * 3 + 1], m->v[i * 3 + 2]);
	fprintf(f, "  ] }\n");
	if (m->uv) {
		fprintf(f, "  texCoord TextureCoordinate { point [\n");
		for (int i = 0; i < m->nv; i++)
			fprintf(f, "   %g %g,\n", m->uv[i * 2], m->uv[i * 2 + 1]);
		fprintf(f, "  ] }\n");
	}
	fprintf(f, "  coordIndex [\n");
	for (int i = 0; i < m->nt; i++)
		fprintf(f, "   %d, %d, %d, -1,\n", m->t[i * 3], m->t[i * 3 + 1], m->t[i * 3 + 2]);
	fprintf(f, "  ]\n }\n}\n");
	return close_out(f, path, false);
}

static void fbx_array(FILE *f, const char *name, const float *values, const int *indices, int count)
{
	fprintf(f, "\t\t%s: *%d {\n\t\t\ta: ", name, count);
	for (int i = 0; i < count; i++) {
		if (values)
			fprintf(f, i ? ",%g" : "%g", values[i]);
		else
			fprintf(f, i ? ",%d" : "%d", i % 3 == 2 ? -indices[i] - 1 : indices[i]);
	}
	fprintf(f, "\n\t\t}\n");
}

static int fbx_save(const char *path, const Mesh *m)
{
	FILE *f = open_out(path, "w");

	if (!f)
		return SDK_INVALID_DIRECTORY;
	fprintf(f, "; FBX 7.3.0 project file\nFBXHeaderExtension:  {\n\tFBXHeaderVersion: 1003\n\tFBXVersion: 7300\n}\n"
		"Objects:  {\n\tGeometry: 1000, \"Geometry::model\", \"Mesh\" {\n");
	fbx_array(f, "Vertices", m->v, NULL, m->nv * 3);
	fbx_array(f, "PolygonVertexIndex", NULL, m->t, m->nt * 3);
	if (m->uv) {
		fprintf(f, "\t\tLayerElementUV: 0 {\n\t\t\tVersion: 101\n\t\t\tName: \"UVMap\"\n"
			"\t\t\tMappingInformationType: \"ByVertice\"\n\t\t\tReferenceInformationType: \"Direct\"\n");
		fbx_array(f, "UV", m->uv, NULL, m->nv * 2);
		fprintf(f, "\t\t}\n\t\tLayer: 0 {\n\t\t\tVersion: 100\n\t\t\tLayerElement:  {\n"
			"\t\t\t\tType: \"LayerElementUV\"\n\t\t\t\tTypedIndex: 0\n\t\t\t}\n\t\t}\n");
	}
	fprintf(f, "\t}\n\tModel: 2000, \"Model::model\", \"Mesh\" {\n\t\tVersion: 232\n\t}\n}\n"
		"Connections:  {\n\tC: \"OO\",1000,2000\n\tC: \"OO\",2000,0\n}\n");
	return close_out(f, path, false);
}

static void mesh_bounds(const Mesh *m, float *lo, float *hi)
{
	for (int i = 0; i < m->nv * 3; i++) {
		lo[i % 3] = fminf(lo[i % 3], m->v[i]);
		hi[i % 3] = fmaxf(hi[i % 3], m->v[i]);
	}
}

/* ---- application context, camera identity, licence ---- */

static struct {
	pthread_mutex_t mutex;
	pthread_t worker;
	bool context, has_worker, cancel, window;
	int stage, stop, mode, fps, rate, mask, frames, keyframes;
	double gravity[3];
	char *output_dir, *image_dir;
	EventHandler on_event;
	StageHandler on_stage;
	ProgressHandler on_progress;
	DrawHandler on_draw;
} S = { .mutex = PTHREAD_MUTEX_INITIALIZER, .gravity = { 0, -1, 0 } };

static char *license_location;
static int64_t external_time;

static const char *machine_hash(char *buf, size_t size, const char *prefix, uint64_t salt)
{
	char id[256] = "";
	uint64_t h = 1469598103934665603ULL ^ salt;
	FILE *f = fopen("/etc/machine-id", "r");

	if (!f || !fgets(id, sizeof id, f))
		gethostname(id, sizeof id - 1);
	if (f)
		fclose(f);
	for (const char *s = id; *s && *s != '\n'; s++)
		h = (h ^ (unsigned char)*s) * 1099511628211ULL;
	snprintf(buf, size, "%s%016llX", prefix, (unsigned long long)h);
	return buf;
}

static void join_worker(void)
{
	if (S.has_worker)
		pthread_join(S.worker, NULL);
	S.has_worker = false;
}

int initializeApplicationContext(const char *applicationName)
{
	S.context = true;
	sdk_log(false, "Application context created for %s", applicationName ? applicationName : "(null)");
	return SDK_OK;
}

int releaseApplicationContext(void)
{
	if (!S.context)
		return fail(SDK_NO_CONTEXT, "No application context");
	pthread_mutex_lock(&S.mutex);
	if (!S.stop)
		S.stop = STOP_DISCARD;
	S.cancel = true;
	pthread_mutex_unlock(&S.mutex);
	join_worker();
	S.context = false;
	sdk_log(false, "Application context released");
	return SDK_OK;
}

bool isHardwareSupported(void)
{
	return true;
}

int getSensorNameAndFirmware(char *name, int nameSize, char *firmware, int firmwareSize)
{
	if (!name || !firmware || nameSize <= 0 || firmwareSize <= 0)
		return fail(SDK_ERROR, "No buffer for the sensor name and firmware");
	snprintf(name, nameSize, "pelvaTra stand-in depth camera");
	snprintf(firmware, firmwareSize, "stand-in 1.0");
	return SDK_OK;
}

const char *getSensorId(void)
{
	static char id[40];
	return id[0] ? id : machine_hash(id, sizeof id, "SENSOR-", 1);
}

const char *getHardwareFingerprint(void)
{
	static char fingerprint[40];
	return fingerprint[0] ? fingerprint : machine_hash(fingerprint, sizeof fingerprint, "", 2);
}

int getLastError(char *buffer, int size)
{
	int n;

	if (!buffer || size <= 0)
		return 0;
	pthread_mutex_lock(&log_mutex);
	n = (int)strlen(last_error);
	n = n < size ? n : size;
	memcpy(buffer, last_error, n);
	pthread_mutex_unlock(&log_mutex);
	return n;
}

int setLicenseLocation(const char *location)
{
	free(license_location);
	license_location = location ? strdup(location) : NULL;
	sdk_log(false, "Licence location: %s", location ? location : "(null)");
	return SDK_OK;
}

int setExternalDateTimeValue(int64_t value)
{
	external_time = value;
	return SDK_OK;
}

void getLicenseInfo(LicenseInfo *info)
{
	sdk_log(true, "No licence (location %s, time %lld)", license_location ? license_location : "(none)", (long long)external_time);
	if (info) {
		info->validUntil = 0;
		info->exists = false;
		info->valid = false;
	}
}

static int licensed(const char *what)
{
	LicenseInfo info;
	getLicenseInfo(&info);
	return info.valid ? SDK_OK : fail(SDK_LICENSE_ERROR, "No valid licence for %s", what);
}

/* ---- the stand-in camera: frames and keyframes on a thread, a textured ellipsoid as the scan ---- */

static void scan_mesh(Mesh *m, int mode, int keyframes, const double *g)
{
	static const float half[3][3] = { { 0.15f, 0.15f, 0.15f }, { 0.25f, 0.35f, 0.2f }, { 0.3f, 0.9f, 0.2f } };
	const float *e = half[mode >= 0 && mode < 3 ? mode : 0];
	int rings = 4 + (keyframes < 28 ? keyframes : 28), segs = 2 * rings;
	double gl = sqrt(g[0] * g[0] + g[1] * g[1] + g[2] * g[2]), up[3] = { 0, 1, 0 }, side[3], fwd[3], dot, len;

	if (gl > 1e-9)
		for (int c = 0; c < 3; c++)
			up[c] = -g[c] / gl;
	side[0] = fabs(up[0]) < 0.9 ? 1 : 0;
	side[1] = 0;
	side[2] = 1 - side[0];
	dot = side[0] * up[0] + side[2] * up[2];
	for (int c = 0; c < 3; c++)
		side[c] -= up[c] * dot;
	len = sqrt(side[0] * side[0] + side[1] * side[1] + side[2] * side[2]);
	for (int c = 0; c < 3; c++)
		side[c] /= len;
	fwd[0] = side[1] * up[2] - side[2] * up[1];
	fwd[1] = side[2] * up[0] - side[0] * up[2];
	fwd[2] = side[0] * up[1] - side[1] * up[0];

	memset(m, 0, sizeof *m);
	snprintf(m->tex, sizeof m->tex, TEXTURE_FILE);
	m->nv = (rings + 1) * (segs + 1);
	m->v = malloc(sizeof(float) * 3 * m->nv);
	m->uv = malloc(sizeof(float) * 2 * m->nv);
	m->t = malloc(sizeof(int) * 3 * segs * (2 * rings - 2));
	for (int i = 0; i <= rings; i++)
		for (int j = 0; j <= segs; j++) {
			double ph = M_PI * i / rings, th = 2 * M_PI * j / segs;
			double x = e[0] * sin(ph) * cos(th), y = e[1] * cos(ph), z = e[2] * sin(ph) * sin(th);
			int n = i * (segs + 1) + j;
			for (int c = 0; c < 3; c++)
				m->v[n * 3 + c] = side[c] * x + up[c] * y + fwd[c] * z;
			m->uv[n * 2] = (float)j / segs;
			m->uv[n * 2 + 1] = 1 - (float)i / rings;
		}
	for (int i = 0; i < rings; i++)
		for (int j = 0; j < segs; j++) {
			int a = i * (segs + 1) + j, b = a + 1, c = a + segs + 1, d = c + 1;
			int tri[2][3] = { { a, b, c }, { b, d, c } };
			for (int k = 0; k < 2; k++)
				if ((k == 0 && i > 0) || (k == 1 && i < rings - 1)) {
					memcpy(m->t + m->nt * 3, tri[k], sizeof tri[k]);
					m->nt++;
				}
		}
}

/* each keyframe "sees" one slice of the azimuth; the slices alternate in tone */
static unsigned char *scan_texture(int keyframes, int size)
{
	unsigned char *px = malloc((size_t)size * size * 3);

	for (int y = 0; y < size; y++)
		for (int x = 0; x < size; x++) {
			unsigned char *p = px + (y * size + x) * 3;
			int slice = x * keyframes / size;
			p[0] = 210 - 80 * y / size;
			p[1] = 150 + (slice & 1) * 40 - 60 * y / size;
			p[2] = 110 + 100 * x / size * (size - y) / size;
		}
	return px;
}

static void set_stage(int stage)
{
	StageHandler handler;

	pthread_mutex_lock(&S.mutex);
	S.stage = stage;
	handler = S.on_stage;
	pthread_mutex_unlock(&S.mutex);
	sdk_log(false, "Scanning stage %d", stage);
	if (handler)
		handler(stage);
}

static void scan_events(int keyframes)
{
	unsigned char stable = 1;
	float coverage = keyframes >= 36 ? 100.0f : keyframes * 100.0f / 36;

	sdk_log(true, "Keyframe %d, coverage %.0f%%", keyframes, coverage);
	if (!S.on_event)
		return;
	if (S.mask & EVENT_TRACKING_STABLE)
		S.on_event(EVENT_TRACKING_STABLE, &stable);
	if (S.mask & EVENT_KEYFRAMES_COUNT)
		S.on_event(EVENT_KEYFRAMES_COUNT, &keyframes);
	if (S.mask & EVENT_COVERAGE)
		S.on_event(EVENT_COVERAGE, &coverage);
}

static bool progress(int value)
{
	bool cancelled;

	pthread_mutex_lock(&S.mutex);
	cancelled = S.cancel;
	pthread_mutex_unlock(&S.mutex);
	if (!cancelled && S.on_progress)
		S.on_progress(value);
	return !cancelled;
}

static void postprocess(void)
{
	char path[4096];
	Mesh m;
	unsigned char *tex;

	set_stage(STAGE_MESH_POSTPROCESSING);
	scan_mesh(&m, S.mode, S.keyframes, S.gravity);
	tex = progress(25) ? scan_texture(S.keyframes, TEXTURE_SIZE) : NULL;
	if (tex && progress(50) && !make_dirs(S.output_dir)
		&& !save_image(join(path, sizeof path, S.output_dir, TEXTURE_FILE), tex, TEXTURE_SIZE, TEXTURE_SIZE) && progress(75)
		&& !ply_save(join(path, sizeof path, S.output_dir, ONLINE_MESH_FILE), &m))
		progress(100);
	if (tex && S.image_dir && !make_dirs(S.image_dir))
		save_image(join(path, sizeof path, S.image_dir, DISPLAY_IMAGE_FILE), tex, TEXTURE_SIZE, TEXTURE_SIZE);
	free(tex);
	mesh_free(&m);
}

static void *capture_loop(void *arg)
{
	struct timespec period = { 1 / S.fps, 1000000000L / S.fps % 1000000000L };
	int stop = STOP_NONE;

	(void)arg;
	while (!stop) {
		int keyframe = 0;
		nanosleep(&period, NULL);
		pthread_mutex_lock(&S.mutex);
		stop = S.stop;
		if (!stop && S.stage == STAGE_SCANNING && ++S.frames % S.rate == 0)
			keyframe = ++S.keyframes;
		pthread_mutex_unlock(&S.mutex);
		if (!stop && S.on_draw)
			S.on_draw();
		if (keyframe)
			scan_events(keyframe);
	}
	if (stop == STOP_SAVE && S.keyframes > 0)
		postprocess();
	set_stage(STAGE_FINISHED);
	return NULL;
}

int startCameraCapturingExt(ScanningParamsExt params, DrawingParams drawing, int datasetCapture)
{
	const char *out = params.baseParams.outputDirectory;
	bool busy;

	if (!S.context)
		return fail(SDK_NO_CONTEXT, "Application context is not initialized");
	pthread_mutex_lock(&S.mutex);
	busy = S.stage != STAGE_NONE && S.stage != STAGE_FINISHED;
	pthread_mutex_unlock(&S.mutex);
	if (busy)
		return fail(SDK_DUPLICATED, "Camera capturing is already running");
	if (!out || !*out)
		return fail(SDK_INVALID_DIRECTORY, "No output directory given");
	join_worker();
	free(S.output_dir);
	S.output_dir = strdup(out);
	free(S.image_dir);
	S.image_dir = params.imageDirectory && *params.imageDirectory ? strdup(params.imageDirectory) : NULL;
	S.mode = params.baseParams.scanningMode;
	S.mask = params.baseParams.eventsMask;
	S.on_event = params.baseParams.eventHandler;
	S.on_stage = params.baseParams.stageHandler;
	S.on_progress = params.baseParams.postprocessingProgressHandler;
	S.on_draw = drawing.drawHandler;
	S.fps = params.grabbingFps > 0 && params.grabbingFps <= 1000 ? params.grabbingFps : 30;
	S.rate = params.keyframesRate > 0 ? params.keyframesRate : 10;
	S.stop = STOP_NONE;
	S.cancel = false;
	S.frames = S.keyframes = 0;
	sdk_log(false, "Camera capturing: mode %d, %d fps, keyframe every %d frames, dataset %d, output %s",
		S.mode, S.fps, S.rate, datasetCapture, out);
	set_stage(STAGE_CAPTURING);
	if (pthread_create(&S.worker, NULL, capture_loop, NULL)) {
		set_stage(STAGE_NONE);
		return fail(SDK_CAMERA_ERROR, "Cannot start the camera thread");
	}
	S.has_worker = true;
	return SDK_OK;
}

int startScanning(int withFoundFaceOnly)
{
	bool capturing;

	pthread_mutex_lock(&S.mutex);
	capturing = S.stage == STAGE_CAPTURING && !S.stop;
	pthread_mutex_unlock(&S.mutex);
	if (!capturing)
		return fail(SDK_NOT_INITIALIZED, "Camera capturing is not running");
	sdk_log(false, "Scanning started (face only: %d)", withFoundFaceOnly);
	pthread_mutex_lock(&S.mutex);
	S.keyframes = 1;
	pthread_mutex_unlock(&S.mutex);
	set_stage(STAGE_SCANNING);
	scan_events(1);
	return SDK_OK;
}

static int request_stop(int how)
{
	bool running;

	pthread_mutex_lock(&S.mutex);
	running = S.has_worker && S.stage != STAGE_FINISHED;
	if (running && how == STOP_SAVE)
		running = !S.stop;
	if (running && !S.stop)
		S.stop = how;
	if (running && how == STOP_DISCARD)
		S.cancel = true;
	pthread_mutex_unlock(&S.mutex);
	return running ? SDK_OK : fail(SDK_NOT_INITIALIZED, "No capturing session to stop");
}

int stopScanning(void)
{
	return request_stop(STOP_SAVE);
}

int stopCameraCapturing(void)
{
	return request_stop(STOP_DISCARD);
}

int cancelMeshPostprocessing(void)
{
	bool running;

	pthread_mutex_lock(&S.mutex);
	running = S.stop == STOP_SAVE && S.stage != STAGE_FINISHED;
	S.cancel |= running;
	pthread_mutex_unlock(&S.mutex);
	return running ? SDK_OK : fail(SDK_NOT_INITIALIZED, "No mesh postprocessing to cancel");
}

int setGravityVector(double x, double y, double z)
{
	pthread_mutex_lock(&S.mutex);
	S.gravity[0] = x;
	S.gravity[1] = y;
	S.gravity[2] = z;
	pthread_mutex_unlock(&S.mutex);
	return SDK_OK;
}

int initializeRenderingWindow(int width, int height)
{
	if (width <= 0 || height <= 0)
		return fail(SDK_INVALID_DRAW_PARAMS, "Invalid rendering window size %dx%d", width, height);
	S.window = true;
	sdk_log(true, "Rendering window %dx%d", width, height);
	return SDK_OK;
}

int resizeRenderingWindow(int width, int height)
{
	return S.window ? initializeRenderingWindow(width, height) : fail(SDK_NOT_INITIALIZED, "No rendering window");
}

int deinitializeRenderingWindow(void)
{
	S.window = false;
	return SDK_OK;
}

int drawLastFrame(void)
{
	return S.window ? SDK_OK : SDK_NOT_INITIALIZED;
}

int setFaceBoundingImagesData(void *faceImage, int faceWidth, int faceHeight, void *fakeFaceImage, int fakeFaceWidth, int fakeFaceHeight)
{
	if (!faceImage || !fakeFaceImage || faceWidth <= 0 || faceHeight <= 0 || fakeFaceWidth <= 0 || fakeFaceHeight <= 0)
		return fail(SDK_INVALID_DRAW_PARAMS, "Invalid face bounding images");
	sdk_log(true, "Face bounding images %dx%d, %dx%d", faceWidth, faceHeight, fakeFaceWidth, fakeFaceHeight);
	return SDK_OK;
}

/* ---- local calculation: the captured mesh, set on the ground and centred, with its texture ---- */

int calculate3DModel(const char *inputDir, const char *outputDir, int bundleCode, CalculationProgressHandler progressCallback)
{
	char in[4096], out[4096];
	float lo[3] = { FLT_MAX, FLT_MAX, FLT_MAX }, hi[3] = { -FLT_MAX, -FLT_MAX, -FLT_MAX };
	struct stat st;
	Mesh m;
	FILE *f;
	int status;

	if (!inputDir || stat(inputDir, &st) || !S_ISDIR(st.st_mode))
		return fail(SDK_INVALID_DIRECTORY, "No captured data directory %s", inputDir ? inputDir : "(null)");
	if (progressCallback)
		progressCallback(bundleCode, 0);
	if ((status = ply_load(join(in, sizeof in, inputDir, ONLINE_MESH_FILE), &m)))
		return status;
	if (!m.nt || !m.uv) {
		mesh_free(&m);
		return fail(SDK_CALCULATION_ERROR, "No textured surface in %s", in);
	}
	if (progressCallback)
		progressCallback(bundleCode, 30);
	mesh_bounds(&m, lo, hi);
	for (int i = 0; i < m.nv; i++) {
		m.v[i * 3] -= (lo[0] + hi[0]) / 2;
		m.v[i * 3 + 1] -= lo[1];
		m.v[i * 3 + 2] -= (lo[2] + hi[2]) / 2;
	}
	if (!(status = make_dirs(outputDir)))
		status = copy_file(join(in, sizeof in, inputDir, m.tex[0] ? texture_name(&m) : TEXTURE_FILE), join(out, sizeof out, outputDir, TEXTURE_FILE));
	if (!status && progressCallback)
		progressCallback(bundleCode, 60);
	snprintf(m.tex, sizeof m.tex, TEXTURE_FILE);
	if (!status)
		status = ply_save(join(out, sizeof out, outputDir, MESH_FILE), &m);
	mesh_free(&m);
	if (!status && progressCallback)
		progressCallback(bundleCode, 90);
	if (!status && (f = open_out(join(out, sizeof out, outputDir, RESULT_INFO_FILE), "w"))) {
		fprintf(f, "{\"uScale\": 1.0, \"vScale\": 1.0, \"modelHeight\": %g, \"stat_data\": \"\", \"stierlitz\": false}\n", hi[1] - lo[1]);
		status = close_out(f, out, false);
	} else if (!status)
		status = SDK_INVALID_DIRECTORY;
	if (status)
		return status;
	sdk_log(false, "Model of bundle %d calculated into %s", bundleCode, outputDir);
	if (progressCallback)
		progressCallback(bundleCode, 100);
	return SDK_OK;
}

/* ---- conversion and model saving ---- */

typedef int (*MeshWriter)(const char *path, const Mesh *m);

static int convert(const char *src, const char *dst, MeshWriter writer)
{
	Mesh m;
	int status;

	if (!dst)
		return fail(SDK_INVALID_DIRECTORY, "No destination file given");
	if ((status = ply_load(src, &m)))
		return status;
	status = writer(dst, &m);
	mesh_free(&m);
	if (!status)
		sdk_log(false, "Converted %s to %s", src, dst);
	return status;
}

int convertPlyToObjForced(const char *src, const char *dst) { return convert(src, dst, obj_save); }
int convertPlyToWrlForced(const char *src, const char *dst) { return convert(src, dst, wrl_save); }
int convertPlyToFbxForced(const char *src, const char *dst) { return convert(src, dst, fbx_save); }
int decryptModelForced(const char *src, const char *dst) { return convert(src, dst, ply_save); }
int convertPlyToObj(const char *src, const char *dst) { return licensed("OBJ export") ?: convertPlyToObjForced(src, dst); }
int convertPlyToWrl(const char *src, const char *dst) { return licensed("WRL export") ?: convertPlyToWrlForced(src, dst); }
int convertPlyToFbx(const char *src, const char *dst) { return licensed("FBX export") ?: convertPlyToFbxForced(src, dst); }
int decryptModel(const char *src, const char *dst) { return licensed("PLY export") ?: decryptModelForced(src, dst); }

/* models are never encrypted by this stand-in, so the encryption flags change nothing */
void replaceVerticesInModel(const char *dstModel, const char *originalModel, const char *srcVerticesModel, int isDstModelEncrypted, int isOrigModelEncrypted, int isSrcVerticesModelEncrypted)
{
	Mesh orig, src;

	(void)isDstModelEncrypted, (void)isOrigModelEncrypted, (void)isSrcVerticesModelEncrypted;
	if (ply_load(originalModel, &orig))
		return;
	if (!ply_load(srcVerticesModel, &src)) {
		if (src.nv != orig.nv)
			fail(SDK_ERROR, "%s has %d vertices, %s has %d", srcVerticesModel, src.nv, originalModel, orig.nv);
		else {
			memcpy(orig.v, src.v, sizeof(float) * 3 * orig.nv);
			ply_save(dstModel, &orig);
		}
		mesh_free(&src);
	}
	mesh_free(&orig);
}

void recolorTexture(const char *dstTextureFile, const char *srcTextureFile, const unsigned char *dstAvgColorRgb, const unsigned char *srcAvgColorRgb)
{
	int w, h;
	unsigned char *px;

	if (!dstAvgColorRgb || !srcAvgColorRgb || !(px = load_image(srcTextureFile, &w, &h)))
		return;
	for (size_t i = 0; i < (size_t)w * h * 3; i++) {
		int v = px[i] + dstAvgColorRgb[i % 3] - srcAvgColorRgb[i % 3];
		px[i] = v < 0 ? 0 : v > 255 ? 255 : v;
	}
	save_image(dstTextureFile, px, w, h);
	free(px);
}

/* ---- model viewer and model-to-file renderer: a small state, and a software rasteriser for files ---- */

typedef struct {
	int id;
	char *mesh, *tex;
} Model;

typedef struct {
	Model models[MAX_MODELS];
	int count, next_id, width, height, logo_width, logo_height;
	float rot[3], pan[2], zoom;
	bool surface, ready;
	unsigned char background[3];
} View;

typedef struct {
	Mesh m;
	unsigned char *tex;
	int tw, th;
} LoadedModel;

static View *view_new(int width, int height)
{
	View *v = calloc(1, sizeof *v);
	v->width = width > 0 ? width : 512;
	v->height = height > 0 ? height : 512;
	v->zoom = 1;
	memset(v->background, 235, 3);
	return v;
}

static void model_free(Model *m)
{
	free(m->mesh);
	free(m->tex);
}

static void view_free(View *v)
{
	for (int i = 0; v && i < v->count; i++)
		model_free(&v->models[i]);
	free(v);
}

static Model *find_model(View *v, int id)
{
	for (int i = 0; v && i < v->count; i++)
		if (v->models[i].id == id)
			return &v->models[i];
	fail(SDK_ERROR, "No model %d in the viewer", id);
	return NULL;
}

static int add_model(View *v, const char *mesh, const char *tex)
{
	Model *m;

	if (!v)
		return -fail(SDK_NOT_INITIALIZED, "No renderer");
	if (!mesh || access(mesh, R_OK))
		return -fail(SDK_FILE_NOT_FOUND, "Cannot open %s", mesh ? mesh : "(null)");
	if (v->count == MAX_MODELS)
		return -fail(SDK_ERROR, "Too many models");
	m = &v->models[v->count++];
	m->id = ++v->next_id;
	m->mesh = strdup(mesh);
	m->tex = tex && *tex ? strdup(tex) : NULL;
	sdk_log(true, "Model %d: %s", m->id, mesh);
	return m->id;
}

static void rotation(float *r, float ax, float ay, float az)
{
	float a = ax * (float)M_PI / 180, b = ay * (float)M_PI / 180, c = az * (float)M_PI / 180;
	float ca = cosf(a), sa = sinf(a), cb = cosf(b), sb = sinf(b), cc = cosf(c), sc = sinf(c);
	float m[9] = { cb * cc, -cb * sc, sb, ca * sc + sa * sb * cc, ca * cc - sa * sb * sc, -sa * cb,
		sa * sc - ca * sb * cc, sa * cc + ca * sb * sc, ca * cb };
	memcpy(r, m, sizeof m);
}

static void draw(const LoadedModel *models, int count, const View *look, float yaw, const float *lo, const float *hi,
	unsigned char *img, float *depth, int w, int h)
{
	float centre[3], radius = 0, r[9], scale;

	for (int k = 0; k < 3; k++) {
		centre[k] = (lo[k] + hi[k]) / 2;
		radius += (hi[k] - lo[k]) * (hi[k] - lo[k]);
	}
	radius = fmaxf(sqrtf(radius) / 2, 1e-6f);
	scale = 0.5f * (w < h ? w : h) * look->zoom / radius;
	rotation(r, look->rot[0], look->rot[1] + yaw, look->rot[2]);
	for (int p = 0; p < w * h; p++) {
		memcpy(img + p * 3, look->background, 3);
		depth[p] = -FLT_MAX;
	}
	for (int i = 0; i < count; i++)
		for (int t = 0; t < models[i].m.nt; t++) {
			const LoadedModel *lm = &models[i];
			float q[3][3], s[3][2], n[3], colour[3] = { 0, 0, 0 }, shade, area;
			for (int k = 0; k < 3; k++) {
				int vi = lm->m.t[t * 3 + k];
				const float *v = lm->m.v + vi * 3;
				for (int c = 0; c < 3; c++)
					q[k][c] = r[c * 3] * (v[0] - centre[0]) + r[c * 3 + 1] * (v[1] - centre[1]) + r[c * 3 + 2] * (v[2] - centre[2]);
				s[k][0] = w / 2.0f + q[k][0] * scale + look->pan[0];
				s[k][1] = h / 2.0f - q[k][1] * scale + look->pan[1];
				if (!look->surface && lm->tex && lm->m.uv) {
					int x = (int)(fminf(fmaxf(lm->m.uv[vi * 2], 0), 1) * (lm->tw - 1));
					int y = (int)((1 - fminf(fmaxf(lm->m.uv[vi * 2 + 1], 0), 1)) * (lm->th - 1));
					for (int c = 0; c < 3; c++)
						colour[c] += lm->tex[(y * lm->tw + x) * 3 + c] / 3.0f;
				} else
					for (int c = 0; c < 3; c++)
						colour[c] += 200 / 3.0f;
			}
			for (int c = 0; c < 3; c++)
				n[c] = (q[1][(c + 1) % 3] - q[0][(c + 1) % 3]) * (q[2][(c + 2) % 3] - q[0][(c + 2) % 3])
					- (q[1][(c + 2) % 3] - q[0][(c + 2) % 3]) * (q[2][(c + 1) % 3] - q[0][(c + 1) % 3]);
			shade = 0.3f + 0.7f * fabsf(n[2]) / fmaxf(sqrtf(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]), 1e-12f);
			area = (s[1][0] - s[0][0]) * (s[2][1] - s[0][1]) - (s[1][1] - s[0][1]) * (s[2][0] - s[0][0]);
			if (fabsf(area) < 1e-9f)
				continue;
			int x0 = fmaxf(0, floorf(fminf(s[0][0], fminf(s[1][0], s[2][0])))), x1 = fminf(w - 1, ceilf(fmaxf(s[0][0], fmaxf(s[1][0], s[2][0]))));
			int y0 = fmaxf(0, floorf(fminf(s[0][1], fminf(s[1][1], s[2][1])))), y1 = fminf(h - 1, ceilf(fmaxf(s[0][1], fmaxf(s[1][1], s[2][1]))));
			for (int y = y0; y <= y1; y++)
				for (int x = x0; x <= x1; x++) {
					float px = x + 0.5f, py = y + 0.5f;
					float b0 = ((s[1][0] - px) * (s[2][1] - py) - (s[1][1] - py) * (s[2][0] - px)) / area;
					float b1 = ((s[2][0] - px) * (s[0][1] - py) - (s[2][1] - py) * (s[0][0] - px)) / area;
					float z = b0 * q[0][2] + b1 * q[1][2] + (1 - b0 - b1) * q[2][2];
					if (b0 < 0 || b1 < 0 || b0 + b1 > 1 || z <= depth[y * w + x])
						continue;
					depth[y * w + x] = z;
					for (int c = 0; c < 3; c++)
						img[(y * w + x) * 3 + c] = (unsigned char)(colour[c] * shade);
				}
		}
}

/* frames of the source's models seen as `look` sees them, turned by `step` degrees a frame */
static unsigned char **render_frames(const View *src, const View *look, int frames, float step)
{
	LoadedModel models[MAX_MODELS];
	float lo[3] = { FLT_MAX, FLT_MAX, FLT_MAX }, hi[3] = { -FLT_MAX, -FLT_MAX, -FLT_MAX }, *depth;
	unsigned char **img = NULL;
	int loaded = 0, w = src->width, h = src->height;

	if (!src->count) {
		fail(SDK_NOT_INITIALIZED, "No model to render");
		return NULL;
	}
	for (; loaded < src->count; loaded++) {
		LoadedModel *lm = &models[loaded];
		if (ply_load(src->models[loaded].mesh, &lm->m))
			goto done;
		lm->tex = src->models[loaded].tex ? load_image(src->models[loaded].tex, &lm->tw, &lm->th) : NULL;
		mesh_bounds(&lm->m, lo, hi);
	}
	img = calloc(frames, sizeof *img);
	depth = malloc(sizeof(float) * w * h);
	for (int f = 0; f < frames; f++) {
		img[f] = malloc((size_t)w * h * 3);
		draw(models, loaded, look, f * step, lo, hi, img[f], depth, w, h);
	}
	free(depth);
done:
	while (loaded-- > 0) {
		mesh_free(&models[loaded].m);
		free(models[loaded].tex);
	}
	return img;
}

static void free_frames(unsigned char **img, int frames)
{
	for (int f = 0; img && f < frames; f++)
		free(img[f]);
	free(img);
}

void *createModelViewerContext(void)
{
	return view_new(0, 0);
}

int initializeModelViewerWindow(View *v)
{
	if (!v)
		return fail(SDK_NOT_INITIALIZED, "No model viewer");
	v->ready = true;
	return SDK_OK;
}

int deinitializeModelViewerWindow(View *v)
{
	view_free(v);
	return SDK_OK;
}

int resizeModelViewerWindow(View *v, int width, int height)
{
	if (!v || width <= 0 || height <= 0)
		return fail(SDK_INVALID_DRAW_PARAMS, "Invalid model viewer size %dx%d", width, height);
	v->width = width;
	v->height = height;
	return SDK_OK;
}

int updateModelViewerWindow(View *v)
{
	return v && v->ready ? SDK_OK : fail(SDK_NOT_INITIALIZED, "Model viewer is not initialized");
}

int loadEncryptedModelInViewerWindow(View *v, const char *model, const char *texture, int isModelEncrypted)
{
	(void)isModelEncrypted;
	return add_model(v, model, texture);
}

int reloadEncryptedModelInViewerWindow(int modelId, View *v, const char *model, const char *texture, int isModelEncrypted)
{
	Model *m = find_model(v, modelId);

	(void)isModelEncrypted;
	if (!m)
		return SDK_ERROR;
	if (!model || access(model, R_OK))
		return fail(SDK_FILE_NOT_FOUND, "Cannot open %s", model ? model : "(null)");
	model_free(m);
	m->mesh = strdup(model);
	m->tex = texture && *texture ? strdup(texture) : NULL;
	return SDK_OK;
}

int removeModelFromViewerWindow(int modelId, View *v)
{
	Model *m = find_model(v, modelId);

	if (!m)
		return SDK_ERROR;
	model_free(m);
	memmove(m, m + 1, (v->models + --v->count - m) * sizeof *m);
	return SDK_OK;
}

void changeModelTextureInViewerWindow(int modelId, View *v, const char *textureFile)
{
	Model *m = find_model(v, modelId);

	if (m) {
		free(m->tex);
		m->tex = textureFile && *textureFile ? strdup(textureFile) : NULL;
	}
}

bool setBackgroundInViewerWindow(View *v, const unsigned char *imageData, int width, int height, int channels)
{
	double sum[3] = { 0, 0, 0 };
	size_t pixels = (size_t)width * height;

	if (!v || !imageData || width <= 0 || height <= 0 || channels < 3)
		return false;
	for (size_t p = 0; p < pixels; p++)
		for (int c = 0; c < 3; c++)
			sum[c] += imageData[p * channels + c];
	for (int c = 0; c < 3; c++)
		v->background[c] = (unsigned char)(sum[c] / pixels);
	return true;
}

void setRenderingModeInViewerWindow(View *v, int isSurfaceMode)
{
	if (v)
		v->surface = isSurfaceMode;
}

void *rotateModelInViewerWindow(View *v, float angleX, float angleY, float angleZ)
{
	if (v) {
		v->rot[0] += angleX;
		v->rot[1] += angleY;
		v->rot[2] += angleZ;
	}
	return v;
}

void *moveModelInViewerWindow(View *v, float dx, float dy)
{
	if (v) {
		v->pan[0] += dx;
		v->pan[1] += dy;
	}
	return v;
}

void *zoomModelInViewerWindow(View *v, float scale)
{
	if (v && scale > 0)
		v->zoom *= scale;
	return v;
}

void *resetModelPositionInViewerWindow(View *v)
{
	if (v) {
		memset(v->rot, 0, sizeof v->rot);
		memset(v->pan, 0, sizeof v->pan);
		v->zoom = 1;
	}
	return v;
}

void *createModelToFileRenderer(int width, int height)
{
	return view_new(width, height);
}

void destroyModelToFileRenderer(View *v)
{
	view_free(v);
}

void modelToFileRendererAddModel(View *v, const char *meshFile, const char *textureFile, int isEncrypted)
{
	(void)isEncrypted;
	add_model(v, meshFile, textureFile);
}

void modelToFileRendererSetLogo(View *v, const void *imageData, int width, int height)
{
	if (v && imageData) {
		v->logo_width = width;
		v->logo_height = height;
	}
}

bool renderModelToFile(View *v, const char *outputFile)
{
	unsigned char **img;
	bool ok;

	if (!v || !outputFile || !(img = render_frames(v, v, 1, 0)))
		return false;
	ok = !save_image(outputFile, img[0], v->width, v->height);
	free_frames(img, 1);
	return ok;
}

/* a turntable from the viewer's current view, with the renderer's models (or the viewer's, when it has none) */
static unsigned char **turntable(View *v, View *viewer, int frames, const char *outputFile)
{
	View look;

	if (!v || !outputFile)
		return NULL;
	look = viewer ? *viewer : *v;
	look.width = v->width;
	look.height = v->height;
	return render_frames(v->count || !viewer ? v : &look, &look, frames, 360.0f / frames);
}

bool renderModelVideo(View *v, const char *outputFile, View *modelRenderer)
{
	enum { FRAMES = 24, FPS = 8 };
	unsigned char **img = turntable(v, modelRenderer, FRAMES, outputFile), *jpeg[FRAMES] = { NULL };
	unsigned long size[FRAMES];
	bool ok = img != NULL;

	for (int f = 0; ok && f < FRAMES; f++)
		ok = (jpeg[f] = jpeg_encode(img[f], v->width, v->height, &size[f])) != NULL;
	ok = ok && !save_avi(outputFile, jpeg, size, FRAMES, v->width, v->height, FPS);
	for (int f = 0; f < FRAMES; f++)
		free(jpeg[f]);
	free_frames(img, FRAMES);
	return ok;
}

/* ---- image utilities, logging, crash listener ---- */

void resizeImage(const char *srcImageFile, const char *dstImageFile, int desiredWidth, int desiredHeight)
{
	int sw, sh, w = desiredWidth, h = desiredHeight;
	unsigned char *src = load_image(srcImageFile, &sw, &sh), *dst;

	if (!src)
		return;
	if (w <= 0 && h <= 0) {
		w = sw;
		h = sh;
	} else if (w <= 0)
		w = (int)((long)sw * h / sh);
	else if (h <= 0)
		h = (int)((long)sh * w / sw);
	w = w > 0 ? w : 1;
	h = h > 0 ? h : 1;
	dst = malloc((size_t)w * h * 3);
	for (int y = 0; y < h; y++)
		for (int x = 0; x < w; x++)
			memcpy(dst + ((size_t)y * w + x) * 3, src + ((size_t)(y * (long)sh / h) * sw + x * (long)sw / w) * 3, 3);
	save_image(dstImageFile, dst, w, h);
	free(src);
	free(dst);
}

void setLoggingFile(const char *logFile)
{
	FILE *f = logFile ? fopen(logFile, "a") : NULL;

	pthread_mutex_lock(&log_mutex);
	if (log_file)
		fclose(log_file);
	log_file = f;
	pthread_mutex_unlock(&log_mutex);
	sdk_log(false, "Logging to %s", logFile ? logFile : "(null)");
}

void setAdvancedLogs(int detailedLog)
{
	detailed_logs = detailedLog;
	sdk_log(false, "Detailed logs %s", detailedLog ? "on" : "off");
}

void flushLogFile(void)
{
	pthread_mutex_lock(&log_mutex);
	if (log_file)
		fflush(log_file);
	pthread_mutex_unlock(&log_mutex);
}

void setNativeCrashListener(CrashHandler callback)
{
	crash_handler = callback;
	sdk_log(true, "Crash listener %s", crash_handler ? "set" : "cleared");
}

/* ---- Tango (Android) and external cameras: none here ---- */

int getTangoCoreVersion(void *jniEnv, void *binder)
{
	(void)jniEnv, (void)binder;
	return 0;
}

const char *getTangoServiceLibraryVersion(void)
{
	return "";
}

int tangoOnServiceConnected(void *jniEnv, void *binder)
{
	(void)jniEnv, (void)binder;
	return -1;
}

void externalCameraNewFrame(void *cameraApi, const void *data, int width, int height, int totalSize, int64_t timestamp)
{
	(void)cameraApi, (void)data, (void)totalSize;
	sdk_log(true, "External frame %dx%d at %lld", width, height, (long long)timestamp);
}

void externalCameraNewFrame2(void *cameraApi, const void *data1, const void *data2, int dataSize1, int dataSize2, int width, int height, int64_t timestamp)
{
	(void)cameraApi, (void)data1, (void)data2, (void)dataSize1, (void)dataSize2;
	sdk_log(true, "External frame pair %dx%d at %lld", width, height, (long long)timestamp);
}
