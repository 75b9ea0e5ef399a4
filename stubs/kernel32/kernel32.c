/* Stand-in for the one Windows kernel32 function that the programs' Logging classes call when
   they start (GetConsoleWindow); Mono loads it as libkernel32.so. A Linux process has a console
   when it has a controlling terminal: the answer is that terminal's session id, shared by every
   process of the session as a console window is on Windows, and none (NULL) without a terminal,
   as Windows answers for a process without a console. */
#include <fcntl.h>
#include <stdint.h>
#include <termios.h>
#include <unistd.h>

void *GetConsoleWindow(void)
{
	int fd = open("/dev/tty", O_RDONLY | O_NOCTTY);
	if (fd < 0)
		return 0;
	pid_t sid = tcgetsid(fd);
	close(fd);
	return sid > 0 ? (void *)(intptr_t)sid : 0;
}
