/* Stand-in of the estimating system's native connector library (not the real one).
 * One code serves the three names the parts import: solmeren_kb_connector.dll (001,
 * UTF-16 results), abc_library_connector.dll (002) and abc_kb_connector.dll (003), whose
 * callers read UTF-8 results here. The real library shows its own dialogs (knowledge-base
 * picker, structure tree, save dialog, filter dialog); the stand-in answers from its input,
 * from kb.txt beside the library, and from CONNECTOR_SAVE_DIR. Results are never freed by
 * the callers, so they are left allocated. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t u16;

/* ---- text helpers ---- */

static char *utf8_of(const u16 *s)
{
    size_t n = 0, i, o = 0;
    char *r;
    if (!s) return strdup("");
    while (s[n]) n++;
    r = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = 0xC0 | c >> 6; r[o++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { r[o++] = 0xE0 | c >> 12; r[o++] = 0x80 | (c >> 6 & 63); r[o++] = 0x80 | (c & 63); }
        else { r[o++] = 0xF0 | c >> 18; r[o++] = 0x80 | (c >> 12 & 63); r[o++] = 0x80 | (c >> 6 & 63); r[o++] = 0x80 | (c & 63); }
    }
    r[o] = 0;
    return r;
}

static u16 *utf16_of(const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    u16 *r = malloc((strlen(s) + 1) * sizeof(u16)), *o = r;
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = (c & 7) << 18 | (p[0] & 63) << 12 | (p[1] & 63) << 6 | (p[2] & 63); p += 3; }
        else if (c >= 0xE0) { c = (c & 15) << 12 | (p[0] & 63) << 6 | (p[1] & 63); p += 2; }
        else if (c >= 0xC0) { c = (c & 31) << 6 | (p[0] & 63); p += 1; }
        if (c >= 0x10000) { c -= 0x10000; *o++ = 0xD800 + (c >> 10); c = 0xDC00 + (c & 0x3FF); }
        *o++ = (u16)c;
    }
    *o = 0;
    return r;
}

typedef struct { char *s; size_t n, cap; } buf;

static void put(buf *b, const char *s, size_t n)
{
    if (b->n + n + 1 > b->cap) { b->cap = (b->n + n + 1) * 2; b->s = realloc(b->s, b->cap); }
    memcpy(b->s + b->n, s, n);
    b->n += n;
    b->s[b->n] = 0;
}

static void puts_(buf *b, const char *s) { put(b, s, strlen(s)); }

static char *base64_decode(const char *s)
{
    static const char *abc = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    char *r = malloc(strlen(s) + 1), *o = r;
    uint32_t acc = 0;
    int bits = 0;
    for (; *s && *s != '='; s++) {
        const char *k = strchr(abc, *s);
        if (!k) continue;
        acc = acc << 6 | (uint32_t)(k - abc);
        if ((bits += 6) >= 8) { bits -= 8; *o++ = (char)(acc >> bits & 0xFF); }
    }
    *o = 0;
    return r;
}

/* The folder of this library, where kb.txt ships. */
static const char *own_dir(void)
{
    static char dir[4096];
    Dl_info info;
    if (!dir[0] && dladdr((void *)own_dir, &info) && info.dli_fname) {
        char *slash;
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        slash = strrchr(dir, '/');
        if (slash) slash[1] = 0; else strcpy(dir, "./");
    }
    return dir;
}

/* ---- the knowledge base: kb.txt, lines "<element type>\t<estimate property>" ---- */

/* Calls found(value, arg) for each string value of key at a depth from min_depth to max_depth. */
static void json_values(const char *j, const char *key, int min_depth, int max_depth, void (*found)(char *, void *), void *arg)
{
    int depth = 0;
    size_t klen = strlen(key);
    for (const char *p = j; *p; p++) {
        if (*p == '{' || *p == '[') depth++;
        else if (*p == '}' || *p == ']') depth--;
        else if (*p == '"') {
            const char *start = ++p;
            while (*p && *p != '"') { if (*p == '\\' && p[1]) p++; p++; }
            if (!*p) break;
            if (depth >= min_depth && depth <= max_depth && (size_t)(p - start) == klen && !strncmp(start, key, klen)) {
                const char *v = p + 1, *e;
                while (*v == ' ' || *v == ':') v++;
                if (*v != '"' || !(e = strchr(v + 1, '"'))) continue;
                found(strndup(v + 1, (size_t)(e - v - 1)), arg);
                p = e;
            }
        }
    }
}

static void keep_first(char *value, void *arg)
{
    char **slot = arg;
    if (*slot) free(value); else *slot = value;
}

/* The value of the top-level "Type" key of an element JSON. */
static char *json_type(const char *j)
{
    char *type = NULL;
    json_values(j, "Type", 1, 1, keep_first, &type);
    return type;
}

static char *kb_lookup(const char *type)
{
    char path[4200], line[8192], *found = NULL;
    FILE *f;
    snprintf(path, sizeof path, "%skb.txt", own_dir());
    if (!type || !(f = fopen(path, "r"))) return NULL;
    while (!found && fgets(line, sizeof line, f)) {
        char *tab = strchr(line, '\t');
        if (!tab || line[0] == '#') continue;
        *tab = 0;
        tab[strcspn(tab + 1, "\r\n") + 1] = 0;
        /* The type itself, or the type followed by more words ("Составные стены  ID=104"). */
        size_t n = strlen(line);
        if (!strncmp(line, type, n) && (type[n] == 0 || type[n] == ' ')) found = strdup(tab + 1);
    }
    fclose(f);
    return found;
}

static const char *REBAR = "Арматурный стержень:";

/* A rebar part named "Арматурный стержень:<spec>" gets its own segment "?<bar entry>*<name>#". */
static void add_rebar_segment(char *name, void *arg)
{
    buf *b = arg;
    char *bar = strstr(name, REBAR) ? kb_lookup("IfcReinforcingBar") : NULL;
    if (bar) {
        puts_(b, "?");
        puts_(b, bar[0] == '?' ? bar + 1 : bar);
        puts_(b, "*");
        puts_(b, name);
        puts_(b, "#");
    }
    free(bar);
    free(name);
}

/* The element JSON, raw or base64, answered with the knowledge-base entry of its type and a
 * segment for each rebar part, or NULL when its type has no entry. */
static char *kb_answer(const char *input)
{
    const char *j = input;
    char *decoded = NULL, *type, *entry;
    buf b = {0};
    while (*j == ' ' || *j == '\n' || *j == '\r') j++;
    if (*j != '{') j = decoded = base64_decode(j);
    type = json_type(j);
    entry = kb_lookup(type);
    if (entry) {
        puts_(&b, entry);
        json_values(j, "Name", 2, 1 << 30, add_rebar_segment, &b);
        free(entry);
    }
    free(type);
    free(decoded);
    return b.s;
}

/* ---- the structure XML: <Root><EstimateInformation><Item Name=".."><Links><Item Value=".."/> ---- */

static const char *NEW_STRUCTURE =
    "<Root><EstimateInformation><Item Name=\"Раздел 1\"><Links></Links></Item></EstimateInformation></Root>";

/* Calls keep(value, arg) for each link <Item Value="..."/> and drops those it refuses. */
static char *filter_links(const char *xml, int (*keep)(const char *, size_t, const char *), const char *arg)
{
    buf b = {0};
    const char *p = xml, *it;
    puts_(&b, "");
    while ((it = strstr(p, "<Item Value=\""))) {
        const char *v = it + 13, *ve = strchr(v, '"'), *end, *close;
        if (!ve) break;
        end = strchr(ve, '>');
        if (!end) break;
        if (end[-1] == '/') end++;
        else if ((close = strstr(end, "</Item>"))) end = close + 7;
        else end++;
        put(&b, p, (size_t)(it - p));
        if (keep(v, (size_t)(ve - v), arg)) put(&b, it, (size_t)(end - it));
        p = end;
    }
    puts_(&b, p);
    return b.s;
}

static int keep_none(const char *v, size_t n, const char *arg) { (void)v; (void)n; (void)arg; return 0; }

/* Keeps a link unless its value is one of the ;-separated ids or starts with id+"+". */
static int keep_unless_id(const char *v, size_t n, const char *ids)
{
    for (const char *p = ids; *p;) {
        size_t len = strcspn(p, ";");
        if (len && n >= len && !strncmp(v, p, len) && (n == len || v[len] == '+')) return 0;
        p += len;
        if (*p) p++;
    }
    return 1;
}

static char *link_ids(const char *cur, const char *ids)
{
    buf links = {0}, b = {0};
    const char *at;
    char *xml;
    puts_(&links, "");
    for (const char *p = ids; *p;) {
        size_t len = strcspn(p, ";");
        if (len) {
            char *id = strndup(p, len);
            char *probe = malloc(len + 16);
            sprintf(probe, "Value=\"%s\"", id);
            if (!strstr(cur, probe) && !strstr(links.s, probe)) {
                puts_(&links, "<Item Value=\"");
                puts_(&links, id);
                puts_(&links, "\" />");
            }
            free(probe);
            free(id);
        }
        p += len;
        if (*p) p++;
    }
    xml = strdup(strstr(cur, "<Item Name=") ? cur : NEW_STRUCTURE);
    at = strstr(xml, "<Item Name=");
    at = strchr(at, '>');
    if (at[-1] == '/') {            /* <Item Name="x"/>: open it */
        put(&b, xml, (size_t)(at - 1 - xml));
        puts_(&b, "><Links>");
        puts_(&b, links.s);
        puts_(&b, "</Links></Item>");
        puts_(&b, at + 1);
    } else {
        const char *l = strstr(at, "<Links"), *next = strstr(at + 1, "<Item Name=");
        if (l && (!next || l < next)) {
            const char *le = strchr(l, '>');
            if (le[-1] == '/') {    /* <Links/> */
                put(&b, xml, (size_t)(l - xml));
                puts_(&b, "<Links>");
                puts_(&b, links.s);
                puts_(&b, "</Links>");
            } else {
                put(&b, xml, (size_t)(le + 1 - xml));
                puts_(&b, links.s);
            }
            puts_(&b, le + 1);
        } else {
            put(&b, xml, (size_t)(at + 1 - xml));
            puts_(&b, "<Links>");
            puts_(&b, links.s);
            puts_(&b, "</Links>");
            puts_(&b, at + 1);
        }
    }
    free(xml);
    free(links.s);
    return b.s;
}

/* "Show" (no ids) answers the structure as it is, or a new empty one; otherwise the ids are
 * linked. */
static char *structure_pick(const char *ids, const char *cur)
{
    return *ids ? link_ids(cur, ids) : strdup(*cur ? cur : NEW_STRUCTURE);
}

/* ---- solmeren_kb_connector.dll (001): UTF-16 in and out ---- */

int SOLMEREN_GET_BIM_PARAM(const u16 *dir, const u16 *input, const u16 *estimateCurrent, int style,
                           const u16 *ids, u16 **param, u16 **estimateNew, int *changed)
{
    char *in = utf8_of(input), *cur = utf8_of(estimateCurrent), *entry = kb_answer(in);
    (void)dir; (void)style; (void)ids;
    *param = utf16_of(entry ? entry : "");
    *estimateNew = utf16_of(cur);
    *changed = entry != NULL;
    free(in);
    free(cur);
    free(entry);
    return *changed ? 0 : -1;
}

int SOLMEREN_GET_ESTIMATE_STRUCTURE(const u16 *ids, const u16 *cur, u16 **out)
{
    char *i = utf8_of(ids), *c = utf8_of(cur), *r = structure_pick(i, c);
    *out = utf16_of(r);
    free(i); free(c); free(r);
    return 1;
}

int DELETE_ITEM_FROM_ES_BY_ID(const u16 *ids, const u16 *cur, u16 **out, int removeFromLayer)
{
    char *i = utf8_of(ids), *c = utf8_of(cur), *r = filter_links(c, keep_unless_id, i);
    (void)removeFromLayer;
    *out = utf16_of(r);
    free(i); free(c); free(r);
    return 1;
}

int CLEAR_ESTIMATE_STRUCTURE(const u16 *cur, u16 **out)
{
    char *c = utf8_of(cur), *r = filter_links(c, keep_none, NULL);
    *out = utf16_of(r);
    free(c); free(r);
    return 1;
}

/* ---- abc_library_connector.dll (002): UTF-16 in, UTF-8 out ---- */

int ABC_GET_BIM_PARAM_N(const u16 *path, const u16 *in, const u16 *smetSection, int inputType,
                        const u16 *listArm, char **outputP, char **outSmetStr, int *s)
{
    char *input = utf8_of(in), *entry = kb_answer(input);
    (void)path; (void)smetSection; (void)inputType; (void)listArm;
    *outputP = entry ? entry : strdup("");
    *outSmetStr = strdup("");
    *s = entry != NULL;
    free(input);
    return entry ? 0 : -1;
}

static char *flag(int on) { return strdup(on ? "1" : "0"); }

/* The filter dialog: the user keeps the first line of its input (the element type) as the
 * filter; the flags are answered unchanged. */
char *DUPLICATEABCPROPERTIESARCHICAD_N(const u16 *in, char **rWithStr, int withStr, char **rWithHide,
                                       int withHide, char **rWithSelected, int withSelected)
{
    *rWithStr = flag(withStr);
    *rWithHide = flag(withHide);
    *rWithSelected = flag(withSelected);
    char *lines;
    if (!in) return strdup("-1");
    lines = utf8_of(in);
    lines[strcspn(lines, "\n")] = 0;
    return lines;
}

int ABC_GET_ESTIMATE_STRUCTURE_N(const u16 *ids, const u16 *xml, char **outXml)
{
    char *i = utf8_of(ids), *c = utf8_of(xml);
    *outXml = structure_pick(i, c);
    free(i); free(c);
    return 1;
}

/* The save dialog: <CONNECTOR_SAVE_DIR, else the working directory>/estimate.<ext>. */
int ABC_SHOW_SAVE_DIALOG_N(const u16 *ext, char **path)
{
    const char *dir = getenv("CONNECTOR_SAVE_DIR");
    char cwd[4096], *e = utf8_of(ext);
    if (!dir || !*dir) dir = getcwd(cwd, sizeof cwd) ? cwd : ".";
    *path = malloc(strlen(dir) + strlen(e) + 16);
    sprintf(*path, "%s/estimate.%s", dir, e);
    free(e);
    return 1;
}

/* 003's name of the same save dialog. */
int ABC_SHOW_SAVE_DIALOG(const u16 *ext, char **path)
{
    return ABC_SHOW_SAVE_DIALOG_N(ext, path);
}
