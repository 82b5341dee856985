/* Replacement for kernel32's profile functions, which Mono has no library for: the ANSI
 * GetPrivateProfileString and WritePrivateProfileString that Helpers.IO.IniFile imports from
 * "kernel32". They read and write INI files as Windows does: sections and keys match without
 * regard to case, values are trimmed (and lose one pair of enclosing quotes), lines starting
 * with ';' are comments, a NULL key lists or deletes a section, a NULL value deletes a key.
 * The import declares no CharSet, so strings come as ANSI, which Mono passes as UTF-8; lengths
 * count bytes, as the ANSI functions do.
 * Built by .ci/run into libkernel32.so, which Mono finds next to Helpers.dll. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char **v; int n; } lines_t;

/* Windows paths keep their backslashes in the program; here they become slashes. */
static char *unix_path(const char *p)
{
    char *s = strdup(p), *c;
    for (c = s; *c; c++) if (*c == '\\') *c = '/';
    return s;
}

static lines_t load(const char *file)
{
    lines_t l = { NULL, 0 };
    char *path = unix_path(file), *buf = NULL;
    size_t cap = 0;
    FILE *f = fopen(path, "rb");
    free(path);
    if (!f) return l;
    while (getline(&buf, &cap, f) != -1) {
        buf[strcspn(buf, "\r\n")] = 0;
        l.v = realloc(l.v, (l.n + 1) * sizeof(char *));
        l.v[l.n++] = strdup(buf);
    }
    free(buf);
    fclose(f);
    return l;
}

static void release(lines_t *l)
{
    for (int i = 0; i < l->n; i++) free(l->v[i]);
    free(l->v);
}

/* Copies s[0..len) trimmed into a new string. */
static char *trimmed(const char *s, size_t len)
{
    while (len && isspace((unsigned char)*s)) { s++; len--; }
    while (len && isspace((unsigned char)s[len - 1])) len--;
    char *r = malloc(len + 1);
    memcpy(r, s, len);
    r[len] = 0;
    return r;
}

/* The section name of a "[name]" line, or NULL. */
static char *section_of(const char *line)
{
    while (isspace((unsigned char)*line)) line++;
    if (*line != '[') return NULL;
    const char *end = strchr(line, ']');
    return trimmed(line + 1, end ? (size_t)(end - line - 1) : strlen(line + 1));
}

/* The key of a "key=value" line (the whole line when it has no '='), or NULL for blank,
 * comment and section lines. */
static char *key_of(const char *line)
{
    const char *s = line;
    while (isspace((unsigned char)*s)) s++;
    if (!*s || *s == ';' || *s == '[') return NULL;
    const char *eq = strchr(s, '=');
    return trimmed(s, eq ? (size_t)(eq - s) : strlen(s));
}

static int same(char *owned, const char *name)
{
    int r = owned && strcasecmp(owned, name) == 0;
    free(owned);
    return r;
}

/* The line index of the section's header, or -1. */
static int find_section(lines_t *l, const char *app)
{
    for (int i = 0; i < l->n; i++)
        if (same(section_of(l->v[i]), app)) return i;
    return -1;
}

/* The line index after the section's last line. */
static int section_end(lines_t *l, int start)
{
    int i = start + 1;
    while (i < l->n) {
        char *s = section_of(l->v[i]);
        if (s) { free(s); break; }
        i++;
    }
    return i;
}

/* Appends a name to a double-null list in ret; returns the new length, or -1 when full. */
static int add_name(char *ret, int size, int len, const char *name)
{
    int n = (int)strlen(name);
    if (len + n + 2 > size) {
        if (size >= 2) {
            int part = size - 2 - len;
            if (part > 0) memcpy(ret + len, name, part);
            ret[size - 2] = 0;
            ret[size - 1] = 0;
        }
        return -1;
    }
    memcpy(ret + len, name, n + 1);
    len += n + 1;
    ret[len] = 0;
    return len;
}

int GetPrivateProfileString(const char *app, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    if (!ret || size <= 0) return 0;
    lines_t l = load(file);
    int len = 0, sec = -1;
    ret[0] = 0;
    if (size > 1) ret[1] = 0;

    if (!app || !key) {
        /* Lists section names, or the keys of one section, each ending in a null, the whole
         * list in two; a list cut short returns size - 2. */
        int from = 0, to = l.n;
        if (app) {
            sec = find_section(&l, app);
            if (sec < 0) to = 0; else { from = sec + 1; to = section_end(&l, sec); }
        }
        for (int i = from; i < to && len >= 0; i++) {
            char *name = app ? key_of(l.v[i]) : section_of(l.v[i]);
            if (name) { len = add_name(ret, size, len, name); free(name); }
        }
        release(&l);
        return len < 0 ? (size >= 2 ? size - 2 : 0) : len;
    }

    char *value = NULL;
    sec = find_section(&l, app);
    if (sec >= 0)
        for (int i = sec + 1, end = section_end(&l, sec); i < end && !value; i++) {
            if (same(key_of(l.v[i]), key)) {
                const char *eq = strchr(l.v[i], '=');
                value = trimmed(eq ? eq + 1 : "", eq ? strlen(eq + 1) : 0);
                size_t n = strlen(value);
                if (n >= 2 && (value[0] == '"' || value[0] == '\'') && value[n - 1] == value[0]) {
                    memmove(value, value + 1, n - 2);
                    value[n - 2] = 0;
                }
            }
        }
    release(&l);
    if (!value) {
        /* The default loses its trailing blanks. */
        const char *d = def ? def : "";
        size_t n = strlen(d);
        while (n && isspace((unsigned char)d[n - 1])) n--;
        value = strndup(d, n);
    }
    len = (int)strlen(value);
    if (len > size - 1) len = size - 1;
    memcpy(ret, value, len);
    ret[len] = 0;
    free(value);
    return len;
}

static int save(lines_t *l, const char *file)
{
    char *path = unix_path(file);
    FILE *f = fopen(path, "wb");
    free(path);
    if (!f) return 0;
    for (int i = 0; i < l->n; i++) fprintf(f, "%s\r\n", l->v[i]);
    return fclose(f) == 0;
}

static void insert(lines_t *l, int at, char *line)
{
    l->v = realloc(l->v, (l->n + 1) * sizeof(char *));
    memmove(l->v + at + 1, l->v + at, (l->n - at) * sizeof(char *));
    l->v[at] = line;
    l->n++;
}

static void erase(lines_t *l, int from, int to)
{
    for (int i = from; i < to; i++) free(l->v[i]);
    memmove(l->v + from, l->v + to, (l->n - to) * sizeof(char *));
    l->n -= to - from;
}

/* Declared returning long, as the caller's DllImport reads it; nonzero means success. */
long WritePrivateProfileString(const char *app, const char *key, const char *val, const char *file)
{
    if (!app || !file) return 0;
    lines_t l = load(file);
    int sec = find_section(&l, app);
    char *line = NULL;
    if (sec < 0 && !(key && val)) { release(&l); return 1; }
    if (key && val) {
        line = malloc(strlen(key) + strlen(val) + 2);
        sprintf(line, "%s=%s", key, val);
    }
    if (sec < 0) {
        char *head = malloc(strlen(app) + 3);
        sprintf(head, "[%s]", app);
        insert(&l, l.n, head);
        insert(&l, l.n, line);
    } else {
        int end = section_end(&l, sec);
        if (!key) erase(&l, sec, end);
        else {
            int at = -1;
            for (int i = sec + 1; i < end && at < 0; i++)
                if (same(key_of(l.v[i]), key)) at = i;
            if (at >= 0 && line) {
                /* The key keeps the name it has in the file. */
                char *name = key_of(l.v[at]);
                free(l.v[at]);
                l.v[at] = malloc(strlen(name) + strlen(val) + 2);
                sprintf(l.v[at], "%s=%s", name, val);
                free(name);
                free(line);
            }
            else if (at >= 0) erase(&l, at, at + 1);
            else if (line) {
                /* A new key goes after the section's last non-blank line. */
                while (end > sec + 1 && strspn(l.v[end - 1], " \t") == strlen(l.v[end - 1])) end--;
                insert(&l, end, line);
            }
        }
    }
    int ok = save(&l, file);
    release(&l);
    return ok;
}
