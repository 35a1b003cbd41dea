/* Stand-in for the native desktop BI library (CSBIClientDLL) that BiLoggerDesktop imports: each sent log is appended as one JSON line to bilog.jsonl. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

/* One log being built: its JSON text so far, "{\"category\":...,\"data\":{" plus fields. */
typedef struct
{
    char *text;
    size_t length;
    size_t capacity;
    int fields;
} Record;

static char *log_folder = NULL;

static void append(Record *r, const char *s, size_t n)
{
    if (r->length + n + 1 > r->capacity)
    {
        size_t capacity = r->capacity ? r->capacity : 256;
        while (r->length + n + 1 > capacity)
            capacity *= 2;
        r->text = realloc(r->text, capacity);
        r->capacity = capacity;
    }
    memcpy(r->text + r->length, s, n);
    r->length += n;
    r->text[r->length] = '\0';
}

static void append_str(Record *r, const char *s)
{
    append(r, s, strlen(s));
}

/* A JSON string literal; NULL gives null. */
static void append_json_string(Record *r, const char *s)
{
    char escape[8];
    if (s == NULL)
    {
        append_str(r, "null");
        return;
    }
    append_str(r, "\"");
    for (; *s; s++)
    {
        unsigned char c = (unsigned char)*s;
        if (c == '"' || c == '\\')
        {
            escape[0] = '\\';
            escape[1] = (char)c;
            append(r, escape, 2);
        }
        else if (c < 0x20)
        {
            snprintf(escape, sizeof escape, "\\u%04x", c);
            append_str(r, escape);
        }
        else
        {
            append(r, (const char *)s, 1);
        }
    }
    append_str(r, "\"");
}

/* Starts the next field: separator and key. */
static void append_key(Record *r, const char *key)
{
    if (r->fields++ > 0)
        append_str(r, ",");
    append_json_string(r, key ? key : "");
    append_str(r, ":");
}

/* Keeps the folder of bilog.jsonl (empty or NULL: the working folder). Always succeeds. */
int BiLogger_Init(int version, const char *appId, const char *path)
{
    (void)version;
    (void)appId;
    free(log_folder);
    log_folder = (path && *path) ? strdup(path) : NULL;
    return 1;
}

void BiLogger_SetEnvironment(const char *env)
{
    (void)env;
}

/* Starts a record of the category; SendAndFree writes and frees it. */
void *BiLogger_Log(const char *category)
{
    Record *r = calloc(1, sizeof(Record));
    append_str(r, "{\"category\":");
    append_json_string(r, category);
    append_str(r, ",\"data\":{");
    return r;
}

void BiLogger_AddDataInt(void *logger, const char *key, int value)
{
    char number[32];
    if (!logger)
        return;
    append_key(logger, key);
    snprintf(number, sizeof number, "%d", value);
    append_str(logger, number);
}

void BiLogger_AddDataLong(void *logger, const char *key, long long value)
{
    char number[32];
    if (!logger)
        return;
    append_key(logger, key);
    snprintf(number, sizeof number, "%lld", value);
    append_str(logger, number);
}

void BiLogger_AddDataBool(void *logger, const char *key, int value)
{
    if (!logger)
        return;
    append_key(logger, key);
    append_str(logger, value ? "true" : "false");
}

void BiLogger_AddDataDouble(void *logger, const char *key, double value)
{
    char number[40];
    if (!logger)
        return;
    append_key(logger, key);
    if (isfinite(value))
    {
        snprintf(number, sizeof number, "%.17g", value);
        append_str(logger, number);
    }
    else
    {
        append_str(logger, "null");
    }
}

void BiLogger_AddDataString(void *logger, const char *key, const char *value)
{
    if (!logger)
        return;
    append_key(logger, key);
    append_json_string(logger, value);
}

/* Appends the record as one line to <Init path>/bilog.jsonl and frees it. */
void BiLogger_SendAndFree(void *logger)
{
    Record *r = logger;
    FILE *file;
    if (!r)
        return;
    append_str(r, "}}\n");
    if (log_folder)
    {
        size_t n = strlen(log_folder) + sizeof "/bilog.jsonl";
        char *name = malloc(n);
        snprintf(name, n, "%s/bilog.jsonl", log_folder);
        file = fopen(name, "a");
        free(name);
    }
    else
    {
        file = fopen("bilog.jsonl", "a");
    }
    if (file)
    {
        fwrite(r->text, 1, r->length, file);
        fclose(file);
    }
    free(r->text);
    free(r);
}

void BiLogger_Flush(void)
{
}

void BiLogger_FlushAll(void)
{
}

void BiLogger_Deinit(void)
{
    free(log_folder);
    log_folder = NULL;
}
