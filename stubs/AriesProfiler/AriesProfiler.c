/*
 * Stand-in for the agent's native CLR profiler library (libAriesProfiler64.so), which is not part of
 * this code. The real one rewrites methods inside the runtime; this one only answers the calls that
 * the agent's ProfilerInterop makes on the jobs run here, with plain values worked out from the
 * process itself. Built by examples/ProfilerHost with gcc.
 */
#include <dirent.h>
#include <limits.h>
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
