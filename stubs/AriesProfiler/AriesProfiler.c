/*
 * Stand-in for the agent's native CLR profiler library (libAriesProfiler64.so), which is not part of
 * this code. The real one rewrites methods inside the runtime; this one only answers the calls that
 * the agent's ProfilerInterop makes on the jobs run here, with plain values worked out from the
 * process itself: its application domain and the classes of its assemblies come from the runtime
 * it is loaded into (Mono's embedding API). Built by examples/ProfilerHost with gcc.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <dirent.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/*
 * A process runs in batch mode when its program lies in DEFAULT_BATCH_EXE_DIR (or below it, with
 * DEFAULT_BATCH_EXE_INCLUDE_SUBDIR=1). The program is the main assembly Mono was started with.
 */
int IsBatchMode(int clrId)
{
	const char *dir = getenv("DEFAULT_BATCH_EXE_DIR");
	const char *sub = getenv("DEFAULT_BATCH_EXE_INCLUDE_SUBDIR");
	char exe[PATH_MAX], cmdline[4096], real[PATH_MAX];
	(void)clrId;
	if (dir == NULL || *dir == '\0' || realpath(dir, real) == NULL)
		return 0;

	/* /proc/self/cmdline: "mono\0[options\0]program.exe\0args..." */
	FILE *f = fopen("/proc/self/cmdline", "rb");
	if (f == NULL)
		return 0;
	size_t n = fread(cmdline, 1, sizeof(cmdline) - 1, f);
	fclose(f);
	cmdline[n] = '\0';
	for (char *p = cmdline; p < cmdline + n; p += strlen(p) + 1)
	{
		size_t len = strlen(p);
		if (len > 4 && strcmp(p + len - 4, ".exe") == 0 && realpath(p, exe) != NULL)
		{
			size_t dlen = strlen(real);
			if (strncmp(exe, real, dlen) != 0 || exe[dlen] != '/')
				return 0;
			if (sub != NULL && strcmp(sub, "1") == 0)
				return 1;
			return strchr(exe + dlen + 1, '/') == NULL;
		}
	}
	return 0;
}

/* ASCII to UTF-16; returns the characters written, without the NUL. */
static int to_utf16(const char *text, uint16_t *out, int room)
{
	int n = 0;
	for (; text[n] != '\0' && n < room - 1; n++)
		out[n] = (unsigned char)text[n];
	out[n] = 0;
	return n;
}

/* The runtime's functions, found in the process it is loaded into (NULL outside Mono). */
static void *mono(const char *name)
{
	return dlsym(RTLD_DEFAULT, name);
}

/*
 * A call into the runtime's functions from native code called by managed code: the thread leaves
 * the state in which the runtime may suspend it without asking, and comes back to it after.
 */
#define RUNTIME_CALL_BEGIN \
	void *stack, *(*enter_)(void **) = mono("mono_threads_enter_gc_unsafe_region"); \
	void (*exit_)(void *, void **) = mono("mono_threads_exit_gc_unsafe_region"); \
	void *cookie_ = enter_ == NULL ? NULL : enter_(&stack);
#define RUNTIME_CALL_END \
	if (exit_ != NULL) exit_(cookie_, &stack);

/* The application domain the caller runs in. */
long long GetAppDomainID(int clrId)
{
	void *(*domain_get)(void) = mono("mono_domain_get");
	(void)clrId;
	if (domain_get == NULL)
		return 0;
	RUNTIME_CALL_BEGIN
	long long domain = (long long)(intptr_t)domain_get();
	RUNTIME_CALL_END
	return domain;
}

#define MAX_IMAGES 1024
struct images { void *image[MAX_IMAGES]; int count; };

static void add_image(void *assembly, void *user)
{
	void *(*get_image)(void *) = mono("mono_assembly_get_image");
	struct images *list = user;
	if (list->count < MAX_IMAGES)
		list->image[list->count++] = get_image(assembly);
}

/* The images of the assemblies the runtime has loaded. */
static int loaded_images(struct images *list)
{
	void (*assembly_foreach)(void (*)(void *, void *), void *) = mono("mono_assembly_foreach");
	list->count = 0;
	if (assembly_foreach == NULL || mono("mono_assembly_get_image") == NULL)
		return 0;
	assembly_foreach(add_image, list);
	return list->count;
}

/* "Namespace.Outer+Inner" of a class. */
static void class_name(void *klass, char *out, size_t room)
{
	const char *(*get_name)(void *) = mono("mono_class_get_name");
	const char *(*get_namespace)(void *) = mono("mono_class_get_namespace");
	void *(*get_nesting)(void *) = mono("mono_class_get_nesting_type");
	void *outer = get_nesting(klass);
	if (outer != NULL)
	{
		class_name(outer, out, room);
		snprintf(out + strlen(out), room - strlen(out), "+%s", get_name(klass));
	}
	else if (*get_namespace(klass) != '\0')
		snprintf(out, room, "%s.%s", get_namespace(klass), get_name(klass));
	else
		snprintf(out, room, "%s", get_name(klass));
}

/*
 * One page of the classes of the loaded assemblies, from the lastIndex-th on: NUL-terminated
 * UTF-16 entries "<module id in hex>,<type name>", then an empty one; outIndex is where the next
 * page starts. Mono keeps no list of the classes it has set up, so every type an assembly defines
 * counts as loaded once its assembly is.
 */
void *GetLoadedClass2(int clrId, long long appDomainId, int lastIndex, unsigned char *buffer, int bufLen, int *outIndex)
{
	int (*table_rows)(void *, int) = mono("mono_image_get_table_rows");
	void *(*class_get)(void *, uint32_t) = mono("mono_class_get");
	uint16_t *out = (uint16_t *)buffer;
	int room = bufLen / 2 - 1, used = 0, index = 0;
	struct images list;
	(void)clrId;
	(void)appDomainId;
	*outIndex = lastIndex;
	out[0] = 0;
	if (table_rows == NULL || class_get == NULL || mono("mono_class_get_nesting_type") == NULL)
		return buffer;
	RUNTIME_CALL_BEGIN
	loaded_images(&list);
	for (int i = 0; i < list.count && *outIndex == lastIndex; i++)
	{
		/* Table 2 is TypeDef; its first row is the <Module> pseudo type. */
		int rows = table_rows(list.image[i], 2);
		for (int row = 2; row <= rows; row++, index++)
		{
			if (index < lastIndex)
				continue;
			void *klass = class_get(list.image[i], 0x02000000 | row);
			if (klass == NULL)
				continue;
			char entry[1024];
			int n = snprintf(entry, sizeof(entry), "%llx,", (unsigned long long)(uintptr_t)list.image[i]);
			class_name(klass, entry + n, sizeof(entry) - n);
			if (used + (int)strlen(entry) + 1 > room)
			{
				*outIndex = index;
				break;
			}
			used += to_utf16(entry, out + used, room - used) + 1;
		}
	}
	RUNTIME_CALL_END
	out[used] = 0;
	if (*outIndex == lastIndex)
		*outIndex = index;
	return buffer;
}

/* 1 when the type (a runtime type handle) belongs to an assembly the runtime has loaded. */
int IsLoadedClass(int clrId, long long appDomainId, long long typeId)
{
	void *(*from_type)(void *) = mono("mono_class_from_mono_type");
	void *(*get_image)(void *) = mono("mono_class_get_image");
	struct images list;
	(void)clrId;
	(void)appDomainId;
	if (from_type == NULL || get_image == NULL || typeId == 0)
		return 0;
	int loaded = 0;
	RUNTIME_CALL_BEGIN
	void *klass = from_type((void *)(intptr_t)typeId);
	void *image = klass == NULL ? NULL : get_image(klass);
	loaded_images(&list);
	for (int i = 0; i < list.count; i++)
		if (list.image[i] == image)
			loaded = 1;
	RUNTIME_CALL_END
	return loaded;
}

/*
 * Threads the runtime runs, read off /proc/self/task: the count in the high 32 bits, and in the low
 * 32 bits how many of them are thread-pool workers (Mono names them "Thread Pool Worker").
 */
long long GetStartedThreadCount(int clrId)
{
	long long all = 0, pool = 0;
	char path[300], name[64];
	(void)clrId;
	DIR *tasks = opendir("/proc/self/task");
	if (tasks == NULL)
		return 0;
	struct dirent *task;
	while ((task = readdir(tasks)) != NULL)
	{
		if (task->d_name[0] == '.')
			continue;
		all++;
		snprintf(path, sizeof(path), "/proc/self/task/%s/comm", task->d_name);
		FILE *f = fopen(path, "r");
		if (f == NULL)
			continue;
		if (fgets(name, sizeof(name), f) != NULL && strncmp(name, "Thread Pool", 11) == 0)
			pool++;
		fclose(f);
	}
	closedir(tasks);
	return all << 32 | pool;
}
