/*
 * Stand-in for the Windows Internet library (wininet.dll) on Linux: the URL cache calls that
 * WindowsPlatform.WinInetService makes (ANSI forms). The "cache" is a folder, $WININET_CACHE_DIR
 * (default /tmp/wininet-cache): each file is one entry, its first line the entry's URL, the rest
 * its data. Entries whose URL starts with "Cookie:" are cookies (lines "name=value"), enumerated
 * by the search pattern "cookie:" and read by InternetGetCookieA; a NULL pattern enumerates the
 * other entries.
 * Built as out/native/libwininet.so; Mono finds it for DllImport("wininet.dll").
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <errno.h>
#include <dirent.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259

typedef struct {
	uint32_t dwStructSize; char *lpszSourceUrlName; char *lpszLocalFileName; uint32_t CacheEntryType, dwUseCount,
	dwHitRate, dwSizeLow, dwSizeHigh; uint64_t LastModifiedTime, ExpireTime, LastAccessTime, LastSyncTime;
	char *lpHeaderInfo; uint32_t dwHeaderInfoSize; char *lpszFileExtension; uint32_t dwExemptDelta;
} ENTRY;
typedef struct { DIR *dir; int cookies; char path[4096]; char url[4096]; } FINDER;

static const char *cache_dir(void) { const char *d = getenv("WININET_CACHE_DIR"); return d && *d ? d : "/tmp/wininet-cache"; }

static int read_url(const char *path, char *url, size_t cb)
{
	FILE *f = fopen(path, "r");
	if (!f) return 0;
	int ok = fgets(url, (int)cb, f) != NULL;
	fclose(f);
	if (ok) url[strcspn(url, "\r\n")] = 0;
	return ok;
}

/* Moves to the next entry of the finder's kind; leaves its file and URL in the finder. */
static int next_entry(FINDER *h)
{
	struct dirent *d;
	while ((d = readdir(h->dir))) {
		if (d->d_name[0] == '.') continue;
		snprintf(h->path, sizeof h->path, "%s/%s", cache_dir(), d->d_name);
		if (!read_url(h->path, h->url, sizeof h->url)) continue;
		if ((strncasecmp(h->url, "Cookie:", 7) == 0) == h->cookies) return 1;
	}
	return 0;
}

static int fill(FINDER *h, ENTRY *e, uint32_t *cb)
{
	size_t need = sizeof(ENTRY) + strlen(h->url) + 1 + strlen(h->path) + 1;
	if (!e || *cb < need) { *cb = (uint32_t)need; errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
	memset(e, 0, sizeof(ENTRY));
	e->dwStructSize = sizeof(ENTRY);
	e->lpszSourceUrlName = strcpy((char *)(e + 1), h->url);
	e->lpszLocalFileName = strcpy(e->lpszSourceUrlName + strlen(h->url) + 1, h->path);
	*cb = (uint32_t)need;
	h->url[0] = 0; /* handed on: the next call moves on */
	return 1;
}

void *FindFirstUrlCacheEntryA(const char *pattern, ENTRY *e, uint32_t *cb)
{
	FINDER *h = calloc(1, sizeof(FINDER));
	h->cookies = pattern && strncasecmp(pattern, "cookie:", 7) == 0;
	if (!(h->dir = opendir(cache_dir())) || !next_entry(h) || !fill(h, e, cb)) {
		int err = errno == ERROR_INSUFFICIENT_BUFFER ? ERROR_INSUFFICIENT_BUFFER : ERROR_NO_MORE_ITEMS;
		if (h->dir) closedir(h->dir);
		free(h);
		errno = err;
		return NULL;
	}
	return h;
}

int FindNextUrlCacheEntryA(FINDER *h, ENTRY *e, uint32_t *cb)
{
	/* A call that found the buffer too small keeps the entry for the next call. */
	if (h->url[0] == 0 && !next_entry(h)) { errno = ERROR_NO_MORE_ITEMS; return 0; }
	return fill(h, e, cb);
}

int FindCloseUrlCache(FINDER *h)
{
	closedir(h->dir);
	free(h);
	return 1;
}

int DeleteUrlCacheEntryA(const char *url)
{
	DIR *dir = opendir(cache_dir());
	struct dirent *d;
	char path[4096], entry[4096];
	int found = 0;
	while (dir && (d = readdir(dir))) {
		snprintf(path, sizeof path, "%s/%s", cache_dir(), d->d_name);
		if (d->d_name[0] != '.' && read_url(path, entry, sizeof entry) && strcmp(entry, url) == 0) found = remove(path) == 0;
	}
	if (dir) closedir(dir);
	if (!found) errno = ERROR_FILE_NOT_FOUND;
	return found;
}

/* The cookies of every "Cookie:user@host/" entry whose host ends the URL's host, as "a=1; b=2". */
int InternetGetCookieA(const char *url, const char *name, char *data, uint32_t *cb)
{
	char host[1024] = "", out[8192] = "", line[4096];
	const char *p = strstr(url, "://");
	p = p ? p + 3 : url;
	snprintf(host, sizeof host, "%.*s", (int)strcspn(p, "/:?#"), p);
	FINDER h = { 0 };
	h.cookies = 1;
	if ((h.dir = opendir(cache_dir()))) {
		while (next_entry(&h)) {
			char *at = strchr(h.url, '@');
			const char *ch = at ? at + 1 : h.url + 7;
			size_t n = strcspn(ch, "/"), hl = strlen(host);
			if (n > hl || strncasecmp(host + hl - n, ch, n) != 0) continue;
			FILE *f = fopen(h.path, "r");
			if (!f) continue;
			fgets(line, sizeof line, f);
			while (fgets(line, sizeof line, f)) {
				line[strcspn(line, "\r\n")] = 0;
				if (!line[0] || (name && strncmp(line, name, strlen(name)) != 0)) continue;
				if (out[0]) strncat(out, "; ", sizeof out - strlen(out) - 1);
				strncat(out, line, sizeof out - strlen(out) - 1);
			}
			fclose(f);
		}
		closedir(h.dir);
	}
	if (!out[0]) { errno = ERROR_NO_MORE_ITEMS; return 0; }
	if (!data || *cb <= strlen(out)) { *cb = (uint32_t)strlen(out) + 1; errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
	strcpy(data, out);
	*cb = (uint32_t)strlen(out) + 1;
	return 1;
}
