/*
 * Stand-in for the Access (Jet) engine's string functions, as a SQLite extension.
 * Every ODBC data source and Jet stand-in connection loads it (LoadExt=), so the
 * project's given SQL runs on SQLite as it is. Only the functions that the SQL
 * calls, with Access's meaning: positions and lengths count characters, not bytes.
 *   mid(s, start[, length])  1-based substring
 *   len(s)                   number of characters
 *   right(s, n)              the last n characters
 *   first(x)                 aggregate: the group's first non-NULL value, in row order
 *                            (Jet's FIRST, as the Jet stand-in's crosstab uses it)
 * A NULL argument gives NULL, as in Access.
 */
#include <sqlite3ext.h>
SQLITE_EXTENSION_INIT1

/* Number of UTF-8 characters in s (n bytes). */
static int utf8_chars(const unsigned char *s, int n)
{
    int i, count = 0;
    for (i = 0; i < n; i++)
        if ((s[i] & 0xC0) != 0x80)
            count++;
    return count;
}

/* Byte offset of character index ch (0-based) in s, or n when past the end. */
static int utf8_offset(const unsigned char *s, int n, int ch)
{
    int i;
    for (i = 0; i < n; i++) {
        if ((s[i] & 0xC0) != 0x80) {
            if (ch == 0)
                return i;
            ch--;
        }
    }
    return n;
}

/* Sets the result to characters [from, from + count) of the text argument. */
static void result_chars(sqlite3_context *ctx, const unsigned char *s, int n, int from, int count)
{
    int begin = utf8_offset(s, n, from);
    int end = utf8_offset(s, n, from + count);
    sqlite3_result_text(ctx, (const char *)s + begin, end - begin, SQLITE_TRANSIENT);
}

static void mid_func(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    const unsigned char *s;
    int n, chars, start, length;
    if (sqlite3_value_type(argv[0]) == SQLITE_NULL) {
        sqlite3_result_null(ctx);
        return;
    }
    s = sqlite3_value_text(argv[0]);
    n = sqlite3_value_bytes(argv[0]);
    chars = utf8_chars(s, n);
    start = sqlite3_value_int(argv[1]);
    length = argc > 2 ? sqlite3_value_int(argv[2]) : chars;
    if (start < 1 || length < 0) {
        sqlite3_result_error(ctx, "Invalid procedure call or argument", -1);
        return;
    }
    if (start > chars) {
        sqlite3_result_text(ctx, "", 0, SQLITE_STATIC);
        return;
    }
    if (length > chars - start + 1)
        length = chars - start + 1;
    result_chars(ctx, s, n, start - 1, length);
}

static void len_func(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    (void)argc;
    if (sqlite3_value_type(argv[0]) == SQLITE_NULL) {
        sqlite3_result_null(ctx);
        return;
    }
    sqlite3_result_int(ctx, utf8_chars(sqlite3_value_text(argv[0]), sqlite3_value_bytes(argv[0])));
}

static void right_func(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    const unsigned char *s;
    int n, chars, count;
    (void)argc;
    if (sqlite3_value_type(argv[0]) == SQLITE_NULL) {
        sqlite3_result_null(ctx);
        return;
    }
    s = sqlite3_value_text(argv[0]);
    n = sqlite3_value_bytes(argv[0]);
    chars = utf8_chars(s, n);
    count = sqlite3_value_int(argv[1]);
    if (count < 0) {
        sqlite3_result_error(ctx, "Invalid procedure call or argument", -1);
        return;
    }
    if (count > chars)
        count = chars;
    result_chars(ctx, s, n, chars - count, count);
}

static void first_step(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    sqlite3_value **first = sqlite3_aggregate_context(ctx, sizeof(sqlite3_value *));
    (void)argc;
    if (first && !*first && sqlite3_value_type(argv[0]) != SQLITE_NULL)
        *first = sqlite3_value_dup(argv[0]);
}

static void first_final(sqlite3_context *ctx)
{
    sqlite3_value **first = sqlite3_aggregate_context(ctx, 0);
    if (first && *first) {
        sqlite3_result_value(ctx, *first);
        sqlite3_value_free(*first);
    } else {
        sqlite3_result_null(ctx);
    }
}

int sqlite3_extension_init(sqlite3 *db, char **err, const sqlite3_api_routines *api)
{
    int flags = SQLITE_UTF8 | SQLITE_DETERMINISTIC;
    (void)err;
    SQLITE_EXTENSION_INIT2(api);
    sqlite3_create_function(db, "mid", 2, flags, 0, mid_func, 0, 0);
    sqlite3_create_function(db, "mid", 3, flags, 0, mid_func, 0, 0);
    sqlite3_create_function(db, "len", 1, flags, 0, len_func, 0, 0);
    sqlite3_create_function(db, "first", 1, SQLITE_UTF8, 0, 0, first_step, first_final);
    return sqlite3_create_function(db, "right", 2, flags, 0, right_func, 0, 0);
}
