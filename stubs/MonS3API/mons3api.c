/* Stand-in for the accounting program's native API library (MonS3API-x64.dll) on Linux. It exports
   Call and CallFree, reads each request in the wire format described in src/_MonS3APIParser.cs and
   answers it from SQLite databases in a data folder:
     program.db      the agendas (agendy), the users (uzivatele) and their rights (prava)
     agenda.<ext>    an agenda's years (roky) and its tables
     dokumenty.<ext> an agenda's documents
   State is kept per session handle (one a LoadDLL), and one mutex guards every Call. It is linked
   with -z nodelete, so a finalizer that calls it after FreeLibrary finds it still there. */
#include <ctype.h>
#include <limits.h>
#include <pthread.h>
#include <setjmp.h>
#include <sqlite3.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* _MonS3APIParser.ValType */
enum { T_EMPTY, T_BYTE, T_WORD, T_CARDINAL, T_INT, T_INT64, T_EXT, T_STR, T_BOOL, T_DATE, T_TIME, T_DATETIME, T_DATA, T_ARRAY };
/* MonS3APIExceptionType */
enum { E_UNKNOWN = 1, E_UNKNOWNFUNCTION = 2, E_UNKNOWNDBERROR = 3, E_FILENOTFOUND = 4, E_APPNAME = 5,
       E_DATAPATH = 8, E_NOTCONNECTED = 9, E_ALREADYCONNECTED = 10, E_NOTLOGGED = 15, E_ALREADYLOGGED = 17,
       E_AGENDANOTSELECT = 18, E_NOTRANSACTION = 19, E_TRANSACTIONALREADYEXISTS = 20, E_TIMEOUT = 21,
       E_TABLENOTFOUND = 22, E_COLNOTFOUND = 23, E_SELECTWHAT = 25, E_DELETEALL = 26 };
/* MonS3APIColumnDataType, indexed by the cell's ValType */
static const uint8_t column_types[] = { [T_STR] = 0, [T_INT] = 1, [T_INT64] = 2, [T_EXT] = 3, [T_BOOL] = 4,
                                        [T_DATE] = 5, [T_TIME] = 6, [T_DATETIME] = 7, [T_DATA] = 8 };
enum { K_PROGRAM, K_AGENDA, K_DOKUMENTY };

typedef struct object {
	uint32_t id;
	int kind, timeout;
	char ext[64];
	sqlite3 *db;
	struct object *next;
} object;

typedef struct session {
	uint32_t id, next_object;
	char *library, *data_path;
	sqlite3 *program;
	int user;
	object *objects;
	struct session *next;
} session;

typedef struct { char *p; size_t n, cap; } buf;

typedef struct { int t; int64_t i; double d; const char *s; uint32_t n; char text[40]; } val;

typedef struct { size_t pos; int like; } bind;

typedef struct {
	const uint8_t *in;
	size_t in_len, pos;
	buf out, sql;
	bind *binds;
	int bind_count;
	char **strs;
	int str_count;
	sqlite3_stmt *stmt;
	session *s;
	object *o;
	jmp_buf fail_jump;
	int error;
	char detail[512];
} ctx;

static pthread_mutex_t call_lock = PTHREAD_MUTEX_INITIALIZER;
static session *sessions;
static uint32_t next_session = 1;

/* **** errors **** */

static void fail(ctx *c, int error, const char *fmt, ...) {
	va_list args;
	va_start(args, fmt);
	vsnprintf(c->detail, sizeof c->detail, fmt, args);
	va_end(args);
	c->error = error;
	longjmp(c->fail_jump, 1);
}

static void db_fail(ctx *c, sqlite3 *db) {
	const char *msg = sqlite3_errmsg(db);
	int code = sqlite3_errcode(db) & 0xff;
	if (code == SQLITE_BUSY || code == SQLITE_LOCKED)
		fail(c, E_TIMEOUT, "%s", msg);
	if (strstr(msg, "no such table"))
		fail(c, E_TABLENOTFOUND, "%s", msg);
	if (strstr(msg, "no such column"))
		fail(c, E_COLNOTFOUND, "%s", msg);
	fail(c, E_UNKNOWNDBERROR, "%s", msg);
}

/* **** answer **** */

static void put(buf *b, const void *p, size_t n) {
	if (b->n + n > b->cap) {
		b->cap = (b->n + n) * 2 + 64;
		b->p = realloc(b->p, b->cap);
	}
	memcpy(b->p + b->n, p, n);
	b->n += n;
}
static void put_u8(buf *b, uint8_t v) { put(b, &v, 1); }
static void put_u16(buf *b, uint16_t v) { put(b, &v, 2); }
static void put_u32(buf *b, uint32_t v) { put(b, &v, 4); }
static void puts_(buf *b, const char *s) { put(b, s, strlen(s)); }

static void w_str(buf *b, const char *s) {
	s = s ? s : "";
	put_u16(b, T_STR);
	put_u32(b, strlen(s));
	puts_(b, s);
}
static void w_byte(buf *b, uint8_t v) { put_u16(b, T_BYTE); put_u8(b, v); }
static void w_bool(buf *b, int v) { put_u16(b, T_BOOL); put_u8(b, v != 0); }
static void w_int(buf *b, int32_t v) { put_u16(b, T_INT); put(b, &v, 4); }
static void w_cardinal(buf *b, uint32_t v) { put_u16(b, T_CARDINAL); put_u32(b, v); }
static void w_data(buf *b, const void *p, uint32_t n) { put_u16(b, T_DATA); put_u32(b, n); put(b, p, n); }
/* An Array item whose count is patched in when it is known. */
static size_t w_array(buf *b) { put_u16(b, T_ARRAY); put_u32(b, 0); return b->n - 4; }
static void patch_count(buf *b, size_t at, uint32_t count) { memcpy(b->p + at, &count, 4); }

static void put_date(buf *b, const char *text) {
	int y = 0, m = 0, d = 0;
	sscanf(text, "%d-%d-%d", &y, &m, &d);
	put_u16(b, y); put_u8(b, m); put_u8(b, d);
}
static void put_time(buf *b, const char *text) {
	int h = 0, mi = 0, s = 0, ms = 0;
	sscanf(text, "%d:%d:%d.%d", &h, &mi, &s, &ms);
	put_u8(b, h); put_u8(b, mi); put_u8(b, s); put_u16(b, ms);
}

/* **** request **** */

static const uint8_t *take(ctx *c, size_t n) {
	if (c->in_len - c->pos < n)
		fail(c, E_UNKNOWN, "request too short");
	c->pos += n;
	return c->in + c->pos - n;
}
static uint8_t r_u8(ctx *c) { return *take(c, 1); }
static uint16_t r_u16(ctx *c) { uint16_t v; memcpy(&v, take(c, 2), 2); return v; }
static uint32_t r_u32(ctx *c) { uint32_t v; memcpy(&v, take(c, 4), 4); return v; }

static void expect(ctx *c, int type) {
	int t = r_u16(c);
	if (t != type)
		fail(c, E_UNKNOWN, "item of type %d expected, %d read", type, t);
}

static char *keep(ctx *c, const void *p, size_t n) {
	char *s = malloc(n + 1);
	memcpy(s, p, n);
	s[n] = 0;
	c->strs = realloc(c->strs, (c->str_count + 1) * sizeof *c->strs);
	return c->strs[c->str_count++] = s;
}

static char *r_str(ctx *c) { expect(c, T_STR); uint32_t n = r_u32(c); return keep(c, take(c, n), n); }
static uint8_t r_byte(ctx *c) { expect(c, T_BYTE); return r_u8(c); }
static uint32_t r_array(ctx *c) { expect(c, T_ARRAY); return r_u32(c); }
static int32_t r_int(ctx *c) { expect(c, T_INT); return (int32_t)r_u32(c); }

/* Reads one typed value; dates and times become SQLite's ISO text. */
static void r_val(ctx *c, val *v) {
	int y, mo, d, h, mi, s, ms;
	v->t = r_u16(c);
	switch (v->t) {
	case T_EMPTY: break;
	case T_BYTE: case T_BOOL: v->i = r_u8(c); break;
	case T_WORD: v->i = r_u16(c); break;
	case T_CARDINAL: v->i = r_u32(c); break;
	case T_INT: v->i = (int32_t)r_u32(c); break;
	case T_INT64: memcpy(&v->i, take(c, 8), 8); break;
	case T_EXT: memcpy(&v->d, take(c, 8), 8); break;
	case T_STR: case T_DATA: v->n = r_u32(c); v->s = (const char *)take(c, v->n); break;
	case T_DATE: case T_TIME: case T_DATETIME:
		v->text[0] = 0;
		if (v->t != T_TIME) {
			y = r_u16(c); mo = r_u8(c); d = r_u8(c);
			snprintf(v->text, 20, "%04d-%02d-%02d%s", y, mo, d, v->t == T_DATETIME ? " " : "");
		}
		if (v->t != T_DATE) {
			h = r_u8(c); mi = r_u8(c); s = r_u8(c); ms = r_u16(c);
			snprintf(v->text + strlen(v->text), 20, ms ? "%02d:%02d:%02d.%03d" : "%02d:%02d:%02d", h, mi, s, ms);
		}
		break;
	default: fail(c, E_UNKNOWN, "value of type %d", v->t);
	}
}

/* **** SQL **** */

static void put_ident(buf *b, const char *name) {
	put_u8(b, '"');
	for (; *name; name++) {
		if (*name == '"')
			put_u8(b, '"');
		put_u8(b, *name);
	}
	put_u8(b, '"');
}

/* Notes the value at pos as the next parameter. */
static void note_bind(ctx *c, size_t pos, int like) {
	c->binds = realloc(c->binds, (c->bind_count + 1) * sizeof *c->binds);
	c->binds[c->bind_count++] = (bind){ pos, like };
}

/* Notes the value at the reader's position as the next parameter and skips it. */
static void add_bind(ctx *c, int like) {
	val v;
	note_bind(c, c->pos, like);
	r_val(c, &v);
}

static void prepare(ctx *c, sqlite3 *db, const char *sql) {
	if (sqlite3_prepare_v2(db, sql, -1, &c->stmt, NULL) != SQLITE_OK)
		db_fail(c, db);
}

/* Prepares c->sql and binds the noted values; like: 1 a leading %, 2 a trailing %. */
static void prepare_bound(ctx *c, sqlite3 *db) {
	size_t pos = c->pos;
	put_u8(&c->sql, 0);
	prepare(c, db, c->sql.p);
	for (int i = 0; i < c->bind_count; i++) {
		val v;
		c->pos = c->binds[i].pos;
		r_val(c, &v);
		int like = c->binds[i].like, k = i + 1;
		switch (v.t) {
		case T_EMPTY: sqlite3_bind_null(c->stmt, k); break;
		case T_EXT: sqlite3_bind_double(c->stmt, k, v.d); break;
		case T_DATA: sqlite3_bind_blob(c->stmt, k, v.s, v.n, SQLITE_TRANSIENT); break;
		case T_DATE: case T_TIME: case T_DATETIME: sqlite3_bind_text(c->stmt, k, v.text, -1, SQLITE_TRANSIENT); break;
		case T_STR:
			if (like) {
				char *p = sqlite3_mprintf("%s%.*s%s", like & 1 ? "%" : "", (int)v.n, v.s, like & 2 ? "%" : "");
				sqlite3_bind_text(c->stmt, k, p, -1, sqlite3_free);
			} else
				sqlite3_bind_text(c->stmt, k, v.s, v.n, SQLITE_TRANSIENT);
			break;
		default: sqlite3_bind_int64(c->stmt, k, v.i);
		}
	}
	c->pos = pos;
}

static int step(ctx *c) {
	int rc = sqlite3_step(c->stmt);
	if (rc != SQLITE_ROW && rc != SQLITE_DONE)
		db_fail(c, sqlite3_db_handle(c->stmt));
	return rc == SQLITE_ROW;
}

static void finish(ctx *c) {
	sqlite3_finalize(c->stmt);
	c->stmt = NULL;
}

static void exec(ctx *c, sqlite3 *db, const char *sql) {
	prepare(c, db, sql);
	step(c);
	finish(c);
}

/* Reads a where list from the request into c->sql as " WHERE ..." with parameters. */
static void r_where(ctx *c) {
	static const char *compare[] = { " = ?", " <> ?", " < ?", " <= ?", " > ?", " >= ?" };
	uint32_t count = r_array(c);
	if (count)
		puts_(&c->sql, " WHERE ");
	for (uint32_t i = 0; i < count; i++) {
		uint8_t type = r_byte(c);
		if (type == 0) puts_(&c->sql, "(");
		else if (type == 1) puts_(&c->sql, ")");
		else if (type == 2) puts_(&c->sql, " AND ");
		else if (type == 3) puts_(&c->sql, " OR ");
		else {
			put_ident(&c->sql, r_str(c));
			uint8_t op = r_byte(c);
			uint32_t values = r_array(c);
			uint32_t needed = op >= 14 ? 2 : op >= 12 ? 0 : 1;
			if (op > 15 || values < needed)
				fail(c, E_UNKNOWN, "condition %d with %u values", op, values);
			if (op < 6)
				puts_(&c->sql, compare[op]);
			else if (op < 12)
				puts_(&c->sql, op & 1 ? " NOT LIKE ?" : " LIKE ?");
			else if (op < 14) {
				puts_(&c->sql, op & 1 ? " NOT IN (" : " IN (");
				for (uint32_t k = 0; k < values; k++)
					puts_(&c->sql, k ? ", ?" : "?");
				puts_(&c->sql, ")");
			} else
				puts_(&c->sql, op & 1 ? " NOT BETWEEN ? AND ?" : " BETWEEN ? AND ?");
			for (uint32_t k = 0; k < values; k++) {
				if (k < needed || op == 12 || op == 13)
					add_bind(c, op < 6 || op > 11 ? 0 : (op >= 8 ? 1 : 0) | (op < 8 || op >= 10 ? 2 : 0));
				else {
					val v;
					r_val(c, &v);
				}
			}
		}
	}
}

/* Reads a list of column and value pairs: ("col", ...) VALUES (?, ...) or "col" = ?, ... */
static void r_values(ctx *c, int update) {
	uint32_t count = r_array(c);
	for (uint32_t i = 0; i < count; i++) {
		puts_(&c->sql, i ? ", " : update ? "" : " (");
		put_ident(&c->sql, r_str(c));
		if (update)
			puts_(&c->sql, " = ?");
		add_bind(c, 0);
	}
	if (!update) {
		puts_(&c->sql, count ? ") VALUES (" : "");
		for (uint32_t i = 0; i < count; i++)
			puts_(&c->sql, i ? ", ?" : "?");
		puts_(&c->sql, count ? ")" : " DEFAULT VALUES");
	}
}

/* The ValType of a cell from its column's declared type, else from what the cell holds. */
static int cell_type(const char *decl, int storage) {
	char d[64] = "";
	for (int i = 0; decl && decl[i] && i < 63; i++)
		d[i] = toupper((unsigned char)decl[i]);
	if (!d[0])
		return storage == SQLITE_INTEGER ? T_INT64 : storage == SQLITE_FLOAT ? T_EXT : storage == SQLITE_BLOB ? T_DATA : T_STR;
	if (strstr(d, "BIGINT") || strstr(d, "INT64")) return T_INT64;
	if (strstr(d, "INT")) return T_INT;
	if (strstr(d, "BOOL")) return T_BOOL;
	if (strstr(d, "DATETIME") || strstr(d, "TIMESTAMP")) return T_DATETIME;
	if (strstr(d, "DATE")) return T_DATE;
	if (strstr(d, "TIME")) return T_TIME;
	if (strstr(d, "BLOB")) return T_DATA;
	if (strstr(d, "DEC") || strstr(d, "NUM") || strstr(d, "REAL") || strstr(d, "FLOA") || strstr(d, "DOUB")) return T_EXT;
	return T_STR;
}

static void put_cell(buf *b, sqlite3_stmt *st, int i) {
	int storage = sqlite3_column_type(st, i), t = cell_type(sqlite3_column_decltype(st, i), storage);
	const char *text = t == T_DATA ? NULL : (const char *)sqlite3_column_text(st, i);
	if (storage == SQLITE_NULL) {
		put_u16(b, T_EMPTY);
		return;
	}
	put_u16(b, t);
	switch (t) {
	case T_INT: put_u32(b, sqlite3_column_int(st, i)); break;
	case T_INT64: { int64_t v = sqlite3_column_int64(st, i); put(b, &v, 8); break; }
	case T_EXT: { double v = sqlite3_column_double(st, i); put(b, &v, 8); break; }
	case T_BOOL: put_u8(b, sqlite3_column_int(st, i) != 0); break;
	case T_DATE: put_date(b, text); break;
	case T_TIME: put_time(b, text); break;
	case T_DATETIME: put_date(b, text); put_time(b, strpbrk(text, " T") ? strpbrk(text, " T") + 1 : ""); break;
	case T_DATA: put_u32(b, sqlite3_column_bytes(st, i)); put(b, sqlite3_column_blob(st, i), sqlite3_column_bytes(st, i)); break;
	default: put_u32(b, sqlite3_column_bytes(st, i)); put(b, text, sqlite3_column_bytes(st, i));
	}
}

/* **** sessions and objects **** */

static void need_program(ctx *c) {
	if (!c->s->program)
		fail(c, E_DATAPATH, "no data path set");
}

static void need_user(ctx *c) {
	if (!c->s->user)
		fail(c, E_NOTLOGGED, "");
}

static sqlite3 *need_db(ctx *c) {
	if (!c->o->db)
		fail(c, E_NOTCONNECTED, "");
	return c->o->db;
}

static int wait_forever(void *unused, int tries) {
	(void)unused; (void)tries;
	sqlite3_sleep(10);
	return 1;
}

static void apply_timeout(object *o) {
	if (o->timeout < 0)
		sqlite3_busy_handler(o->db, wait_forever, NULL);
	else
		sqlite3_busy_timeout(o->db, o->timeout);
}

static void close_object(object *o) {
	sqlite3_close_v2(o->db);
	o->db = NULL;
}

/* Steps the prepared agenda query and writes each agenda found; answers how many. */
static int put_agendas(ctx *c) {
	int count = 0;
	for (; step(c); count++) {
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 0));
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 1));
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 2));
		w_byte(&c->out, sqlite3_column_int(c->stmt, 3));
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 4));
		w_bool(&c->out, sqlite3_column_int(c->stmt, 5));
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 6));
	}
	finish(c);
	return count;
}

#define AGENDA_SELECT "SELECT nazev, db_nazev, ic, pravo, ext, demo, poznamka FROM agendy"

/* Writes the agenda of the given ext; an unknown agenda is FileNotFound. */
static void put_agenda(ctx *c, const char *ext) {
	need_program(c);
	prepare(c, c->s->program, AGENDA_SELECT " WHERE ext = lower(?)");
	sqlite3_bind_text(c->stmt, 1, ext, -1, SQLITE_TRANSIENT);
	if (!put_agendas(c))
		fail(c, E_FILENOTFOUND, "agenda %s", ext);
}

static char *translate(const char *password) {
	static char hex[17];
	uint64_t h = 14695981039346656037ULL;
	for (; *password; password++)
		h = (h ^ (uint8_t)*password) * 1099511628211ULL;
	snprintf(hex, sizeof hex, "%016llx", (unsigned long long)h);
	return hex;
}

static void unload(session *s) {
	while (s->objects) {
		object *o = s->objects;
		s->objects = o->next;
		close_object(o);
		free(o);
	}
	sqlite3_close_v2(s->program);
	free(s->library);
	free(s->data_path);
	free(s);
}

static object *new_object(ctx *c, int kind) {
	object *o = calloc(1, sizeof *o);
	o->id = ++c->s->next_object;
	o->kind = kind;
	o->timeout = 5000;
	o->next = c->s->objects;
	c->s->objects = o;
	w_data(&c->out, &o->id, 4);
	return o;
}

/* **** functions **** */

static void f_LoadDLL(ctx *c) {
	expect(c, T_CARDINAL);
	r_u32(c);
	char *app = r_str(c), *library = r_str(c);
	if (!*app)
		fail(c, E_APPNAME, "");
	session *s = calloc(1, sizeof *s);
	s->id = next_session++;
	s->library = strdup(library);
	s->next = sessions;
	sessions = s;
	w_data(&c->out, &s->id, 4);
}

static void f_UnLoadDLL(ctx *c) {
	for (session **p = &sessions; *p; p = &(*p)->next)
		if (*p == c->s) {
			*p = c->s->next;
			unload(c->s);
			return;
		}
}

static void f_FindData(ctx *c) {
	char path[PATH_MAX + 8], full[PATH_MAX];
	struct stat st;
	snprintf(path, sizeof path, "%s", c->s->library);
	char *slash = strrchr(path, '/');
	strcpy(slash ? slash + 1 : path, "Data");
	w_str(&c->out, stat(path, &st) == 0 && S_ISDIR(st.st_mode) && realpath(path, full) ? full : "");
}

static void f_SetDataPath(ctx *c) {
	char *path = r_str(c), *file = sqlite3_mprintf("%s/program.db", path);
	struct stat st;
	sqlite3 *db = NULL;
	int ok = stat(file, &st) == 0 && S_ISREG(st.st_mode) && sqlite3_open_v2(file, &db, SQLITE_OPEN_READWRITE, NULL) == SQLITE_OK;
	sqlite3_free(file);
	if (!ok) {
		sqlite3_close_v2(db);
		fail(c, E_DATAPATH, "%s", path);
	}
	sqlite3_close_v2(c->s->program);
	free(c->s->data_path);
	c->s->program = db;
	c->s->data_path = strdup(path);
	c->s->user = 0;
}

static void f_GetProgramInstance(ctx *c) { new_object(c, K_PROGRAM); }
static void f_GetAgendaInstance(ctx *c) { new_object(c, K_AGENDA); }
static void f_GetDokumentyInstance(ctx *c) { new_object(c, K_DOKUMENTY); }

static void f_GetLoginInformation(ctx *c) { w_byte(&c->out, c->s->user != 0); }

static void f_TranslatePassword(ctx *c) { w_str(&c->out, translate(r_str(c))); }

/* No window here: the password is asked for on standard error and read from standard input. */
static void f_LoginDialog(ctx *c) {
	char line[1024];
	val parent_form;
	r_val(c, &parent_form);
	fputs("Heslo: ", stderr);
	fflush(stderr);
	if (!fgets(line, sizeof line, stdin)) {
		w_str(&c->out, "");
		return;
	}
	line[strcspn(line, "\r\n")] = 0;
	w_str(&c->out, translate(line));
}

static void f_Login(ctx *c) {
	char *password = r_str(c);
	need_program(c);
	if (c->s->user)
		fail(c, E_ALREADYLOGGED, "");
	prepare(c, c->s->program, "SELECT id FROM uzivatele WHERE heslo = ?");
	sqlite3_bind_text(c->stmt, 1, password, -1, SQLITE_TRANSIENT);
	if (step(c))
		c->s->user = sqlite3_column_int(c->stmt, 0);
	finish(c);
	w_bool(&c->out, c->s->user != 0);
}

static void f_Logout(ctx *c) {
	need_user(c);
	c->s->user = 0;
}

static void f_GetUserInfo(ctx *c) {
	need_user(c);
	prepare(c, c->s->program, "SELECT kod, id, jmeno, cele_jmeno, typ FROM uzivatele WHERE id = ?");
	sqlite3_bind_int(c->stmt, 1, c->s->user);
	if (!step(c))
		fail(c, E_NOTLOGGED, "user %d", c->s->user);
	w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 0));
	w_int(&c->out, sqlite3_column_int(c->stmt, 1));
	for (int i = 2; i < 5; i++)
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, i));
	finish(c);
}

static void f_GetUserRights(ctx *c) {
	uint32_t count = 0;
	need_user(c);
	size_t at = w_array(&c->out);
	prepare(c, c->s->program, "SELECT typ_seznamu, nazev FROM prava WHERE uzivatel = ? ORDER BY rowid");
	sqlite3_bind_int(c->stmt, 1, c->s->user);
	for (; step(c); count++) {
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 0));
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 1));
	}
	finish(c);
	patch_count(&c->out, at, count);
}

static void f_GetListAgend(ctx *c) {
	need_program(c);
	size_t at = w_array(&c->out);
	prepare(c, c->s->program, AGENDA_SELECT " ORDER BY rowid");
	patch_count(&c->out, at, put_agendas(c));
}

static void f_GetAgendaInfo(ctx *c) { put_agenda(c, r_str(c)); }

static void f_SetAgenda(ctx *c) {
	char *ext = r_str(c);
	if (c->o->db)
		fail(c, E_ALREADYCONNECTED, "");
	size_t at = c->out.n;
	put_agenda(c, ext);
	c->out.n = at;
	snprintf(c->o->ext, sizeof c->o->ext, "%s", ext);
	for (char *p = c->o->ext; *p; p++)
		*p = tolower((unsigned char)*p);
}

static void f_AgendaGetAgendaInfo(ctx *c) {
	if (!c->o->ext[0])
		fail(c, E_AGENDANOTSELECT, "");
	put_agenda(c, c->o->ext);
}

static void f_GetYearList(ctx *c) {
	uint32_t count = 0;
	prepare(c, need_db(c), "SELECT poradi, od, do, pravo, nazev FROM roky ORDER BY poradi");
	size_t at = w_array(&c->out);
	for (; step(c); count++) {
		put_u16(&c->out, T_WORD);
		put_u16(&c->out, sqlite3_column_int(c->stmt, 0));
		put_u16(&c->out, T_DATE);
		put_date(&c->out, (const char *)sqlite3_column_text(c->stmt, 1));
		put_u16(&c->out, T_DATE);
		put_date(&c->out, (const char *)sqlite3_column_text(c->stmt, 2));
		w_byte(&c->out, sqlite3_column_int(c->stmt, 3));
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 4));
	}
	finish(c);
	patch_count(&c->out, at, count);
}

static void f_Destroy(ctx *c) {
	for (object **p = &c->s->objects; *p; p = &(*p)->next)
		if (*p == c->o) {
			*p = c->o->next;
			close_object(c->o);
			free(c->o);
			return;
		}
}

static void f_Connect(ctx *c) {
	static const char *files[] = { "program.db", "agenda.%s", "dokumenty.%s" };
	object *o = c->o;
	if (o->db)
		fail(c, E_ALREADYCONNECTED, "");
	need_program(c);
	if (o->kind != K_PROGRAM && !o->ext[0])
		fail(c, E_AGENDANOTSELECT, "");
	if (o->kind != K_PROGRAM)
		need_user(c);
	char *name = sqlite3_mprintf(files[o->kind], o->ext), *file = sqlite3_mprintf("%s/%s", c->s->data_path, name);
	int rc = sqlite3_open_v2(file, &o->db, SQLITE_OPEN_READWRITE, NULL);
	sqlite3_free(name);
	sqlite3_free(file);
	if (rc != SQLITE_OK) {
		close_object(o);
		fail(c, E_FILENOTFOUND, "%s", sqlite3_errstr(rc));
	}
	/* "name" is always a column, never a string, so that a missing column is an error. */
	sqlite3_db_config(o->db, SQLITE_DBCONFIG_DQS_DML, 0, NULL);
	apply_timeout(o);
}

static void f_Disconnect(ctx *c) {
	need_db(c);
	close_object(c->o);
}

static void f_GetTableList(ctx *c) {
	sqlite3 *db = need_db(c);
	uint32_t count = 0;
	int write = sqlite3_db_readonly(db, "main") ? 0 : 1;
	size_t at = w_array(&c->out);
	prepare(c, db, "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY name");
	for (; step(c); count++) {
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 0));
		w_byte(&c->out, 1);
		w_byte(&c->out, write);
		w_byte(&c->out, write);
	}
	finish(c);
	patch_count(&c->out, at, count);
}

static void f_GetTableColumns(ctx *c) {
	char *table = r_str(c);
	uint32_t count = 0;
	size_t at = w_array(&c->out);
	prepare(c, need_db(c), "SELECT name, type FROM pragma_table_info(?)");
	sqlite3_bind_text(c->stmt, 1, table, -1, SQLITE_TRANSIENT);
	for (; step(c); count++) {
		const char *type = (const char *)sqlite3_column_text(c->stmt, 1), *size = strchr(type, '(');
		w_str(&c->out, (const char *)sqlite3_column_text(c->stmt, 0));
		w_byte(&c->out, column_types[cell_type(type, SQLITE_TEXT)]);
		w_cardinal(&c->out, size ? atoi(size + 1) : 0);
	}
	finish(c);
	if (!count)
		fail(c, E_TABLENOTFOUND, "%s", table);
	patch_count(&c->out, at, count);
}

static void f_SettingsLockTimeout_Get(ctx *c) { w_int(&c->out, c->o->timeout); }

static void f_SettingsLockTimeout_Set(ctx *c) {
	c->o->timeout = r_int(c);
	if (c->o->db)
		apply_timeout(c->o);
}

static void f_TransactionStart(ctx *c) {
	sqlite3 *db = need_db(c);
	if (!sqlite3_get_autocommit(db))
		fail(c, E_TRANSACTIONALREADYEXISTS, "");
	exec(c, db, "BEGIN");
}

static void f_TransactionCommit(ctx *c) {
	sqlite3 *db = need_db(c);
	if (sqlite3_get_autocommit(db))
		fail(c, E_NOTRANSACTION, "");
	exec(c, db, "COMMIT");
}

static void f_TransactionRollback(ctx *c) {
	sqlite3 *db = need_db(c);
	if (!sqlite3_get_autocommit(db))
		exec(c, db, "ROLLBACK");
}

/* Starts c->sql with the given text and the quoted table name read from the request. */
static sqlite3 *start_sql(ctx *c, const char *start, const char *after) {
	char *table = r_str(c);
	sqlite3 *db = need_db(c);
	puts_(&c->sql, start);
	put_ident(&c->sql, table);
	puts_(&c->sql, after);
	return db;
}

static void f_GetRowExists(ctx *c) {
	sqlite3 *db = start_sql(c, "SELECT EXISTS (SELECT 1 FROM ", "");
	r_where(c);
	puts_(&c->sql, ")");
	prepare_bound(c, db);
	step(c);
	w_bool(&c->out, sqlite3_column_int(c->stmt, 0));
}

static void f_GetRowCount(ctx *c) {
	sqlite3 *db = start_sql(c, "SELECT COUNT(*) FROM ", "");
	r_where(c);
	prepare_bound(c, db);
	step(c);
	w_cardinal(&c->out, sqlite3_column_int(c->stmt, 0));
}

static void f_GetRows(ctx *c) {
	char *table = r_str(c);
	sqlite3 *db = need_db(c);
	uint32_t what = r_array(c), sort, rows = 0;
	if (!what)
		fail(c, E_SELECTWHAT, "");
	puts_(&c->sql, "SELECT ");
	for (uint32_t i = 0; i < what; i++) {
		char *column = r_str(c);
		puts_(&c->sql, i ? ", " : "");
		if (strcmp(column, "*") == 0)
			puts_(&c->sql, "*");
		else
			put_ident(&c->sql, column);
	}
	puts_(&c->sql, " FROM ");
	put_ident(&c->sql, table);
	r_where(c);
	sort = r_array(c);
	for (uint32_t i = 0; i < sort; i++) {
		puts_(&c->sql, i ? ", " : " ORDER BY ");
		put_ident(&c->sql, r_str(c));
		puts_(&c->sql, r_byte(c) ? " DESC" : " ASC");
	}
	size_t from = c->pos, limit;
	r_int(c);
	limit = c->pos;
	r_int(c);
	note_bind(c, limit, 0);
	note_bind(c, from, 0);
	puts_(&c->sql, " LIMIT ? OFFSET ?");
	prepare_bound(c, db);

	/* The column header goes only with rows: it is written first and cut off when none came. */
	size_t at = w_array(&c->out), header = c->out.n;
	int columns = sqlite3_column_count(c->stmt);
	patch_count(&c->out, w_array(&c->out), columns);
	for (int i = 0; i < columns; i++) {
		char *name = keep(c, sqlite3_column_name(c->stmt, i), strlen(sqlite3_column_name(c->stmt, i)));
		for (char *p = name; *p; p++)
			*p = tolower((unsigned char)*p);
		w_str(&c->out, name);
	}
	for (; step(c); rows++)
		for (int i = 0; i < columns; i++)
			put_cell(&c->out, c->stmt, i);
	patch_count(&c->out, at, rows);
	if (!rows)
		c->out.n = header;
}

static void f_AddRow(ctx *c) {
	sqlite3 *db = start_sql(c, "INSERT INTO ", "");
	r_values(c, 0);
	prepare_bound(c, db);
	step(c);
	w_int(&c->out, (int32_t)sqlite3_last_insert_rowid(db));
}

static void f_UpdateRows(ctx *c) {
	sqlite3 *db = start_sql(c, "UPDATE ", " SET ");
	r_values(c, 1);
	r_where(c);
	prepare_bound(c, db);
	step(c);
	w_int(&c->out, sqlite3_changes(db));
}

static void f_DeleteRows(ctx *c) {
	sqlite3 *db = start_sql(c, "DELETE FROM ", "");
	size_t before = c->sql.n;
	r_where(c);
	if (c->sql.n == before)
		fail(c, E_DELETEALL, "");
	prepare_bound(c, db);
	step(c);
	w_int(&c->out, sqlite3_changes(db));
}

static void f_DeleteAll(ctx *c) {
	sqlite3 *db = start_sql(c, "DELETE FROM ", "");
	prepare_bound(c, db);
	step(c);
	w_int(&c->out, sqlite3_changes(db));
}

/* need: 0 nothing, 1 a session, 2 a session and an object */
static const struct { const char *name; void (*run)(ctx *); int need; } functions[] = {
	{ "LoadDLL", f_LoadDLL, 0 }, { "UnLoadDLL", f_UnLoadDLL, 1 }, { "FindData", f_FindData, 1 },
	{ "SetDataPath", f_SetDataPath, 1 }, { "GetProgramInstance", f_GetProgramInstance, 1 },
	{ "GetAgendaInstance", f_GetAgendaInstance, 1 }, { "GetDokumentyInstance", f_GetDokumentyInstance, 1 },
	{ "GetLoginInformation", f_GetLoginInformation, 1 }, { "LoginDialog", f_LoginDialog, 1 },
	{ "TranslatePassword", f_TranslatePassword, 1 }, { "Login", f_Login, 1 }, { "Logout", f_Logout, 1 },
	{ "GetUserInfo", f_GetUserInfo, 1 }, { "GetUserRights", f_GetUserRights, 1 },
	{ "GetListAgend", f_GetListAgend, 1 }, { "GetAgendaInfo", f_GetAgendaInfo, 1 },
	{ "Agenda.SetAgenda", f_SetAgenda, 2 }, { "Agenda.GetAgendaInfo", f_AgendaGetAgendaInfo, 2 },
	{ "Agenda.GetYearList", f_GetYearList, 2 }, { "_._Destroy", f_Destroy, 2 }, { "_._Connect", f_Connect, 2 },
	{ "_._Disconnect", f_Disconnect, 2 }, { "_._GetTableList", f_GetTableList, 2 },
	{ "_._GetTableColumns", f_GetTableColumns, 2 }, { "_._SettingsLockTimeout_Get", f_SettingsLockTimeout_Get, 2 },
	{ "_._SettingsLockTimeout_Set", f_SettingsLockTimeout_Set, 2 }, { "_._TransactionStart", f_TransactionStart, 2 },
	{ "_._TransactionCommit", f_TransactionCommit, 2 }, { "_._TransactionRollback", f_TransactionRollback, 2 },
	{ "_._GetRowExists", f_GetRowExists, 2 }, { "_._GetRowCount", f_GetRowCount, 2 }, { "_._GetRows", f_GetRows, 2 },
	{ "_._AddRow", f_AddRow, 2 }, { "_._UpdateRows", f_UpdateRows, 2 }, { "_._DeleteRows", f_DeleteRows, 2 },
	{ "_._DeleteAll", f_DeleteAll, 2 },
};

/* Reads a handle item: Empty gives 0, else 4 bytes of Data. */
static uint32_t r_handle(ctx *c) {
	val v;
	uint32_t id = 0;
	r_val(c, &v);
	if (v.t == T_DATA && v.n == 4)
		memcpy(&id, v.s, 4);
	else if (v.t != T_EMPTY)
		fail(c, E_UNKNOWN, "bad handle");
	return id;
}

static void dispatch(ctx *c) {
	uint32_t session_id = r_handle(c), object_id = r_handle(c);
	char *name = r_str(c);
	for (c->s = sessions; c->s && c->s->id != session_id; c->s = c->s->next)
		;
	for (c->o = c->s ? c->s->objects : NULL; c->o && c->o->id != object_id; c->o = c->o->next)
		;
	for (size_t i = 0; i < sizeof functions / sizeof *functions; i++)
		if (strcmp(functions[i].name, name) == 0) {
			if (functions[i].need >= 1 && !c->s)
				fail(c, E_UNKNOWN, "unknown session");
			if (functions[i].need >= 2 && !c->o)
				fail(c, E_UNKNOWN, "unknown object");
			functions[i].run(c);
			return;
		}
	fail(c, E_UNKNOWNFUNCTION, "%s", name);
}

uint64_t Call(uint64_t inp) {
	ctx c = { 0 };
	uint32_t length;
	pthread_mutex_lock(&call_lock);
	c.in = (const uint8_t *)(uintptr_t)inp;
	memcpy(&length, c.in, 4);
	c.in_len = length;
	c.pos = 4;
	put_u32(&c.out, 0);
	w_cardinal(&c.out, 0);
	if (setjmp(c.fail_jump) == 0)
		dispatch(&c);
	else {
		c.out.n = 4;
		w_cardinal(&c.out, c.error);
		w_str(&c.out, c.detail);
	}
	sqlite3_finalize(c.stmt);
	free(c.sql.p);
	free(c.binds);
	for (int i = 0; i < c.str_count; i++)
		free(c.strs[i]);
	free(c.strs);
	patch_count(&c.out, 0, c.out.n);
	pthread_mutex_unlock(&call_lock);
	return (uint64_t)(uintptr_t)c.out.p;
}

void CallFree(uint64_t inp) { free((void *)(uintptr_t)inp); }
