/* Stand-in for the Windows PlaySound call in winmm.dll, which Mono does not have. Built into
 * libwinmm.so beside the program's .exe, where Mono looks for "winmm.dll". There is no sound
 * device here: it checks that the file is a RIFF/WAVE file and names it on standard error. */
#include <stdio.h>
#include <string.h>

int PlaySound(const char *pszSound, void *hmod, unsigned int fdwSound)
{
	char path[4096];
	char header[12];
	FILE *file;
	size_t i;
	int isWave = 0;

	(void) hmod;
	(void) fdwSound;
	if (pszSound == NULL || strlen(pszSound) >= sizeof(path))
		return 0;

	/* The program joins its folder and the file name with a backslash. */
	for (i = 0; pszSound[i] != '\0'; i++)
		path[i] = (pszSound[i] == '\\') ? '/' : pszSound[i];
	path[i] = '\0';

	file = fopen(path, "rb");
	if (file != NULL)
	{
		isWave = fread(header, 1, sizeof(header), file) == sizeof(header)
			&& memcmp(header, "RIFF", 4) == 0 && memcmp(header + 8, "WAVE", 4) == 0;
		fclose(file);
	}

	fprintf(stderr, "PlaySound: %s%s\n", path, isWave ? "" : " (not a wave file)");
	return isWave;
}
