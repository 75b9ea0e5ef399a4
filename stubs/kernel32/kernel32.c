/* Stand-in for the one Windows kernel32 function that the programs' Logging classes call when
   they start (GetConsoleWindow); Mono loads it as libkernel32.so. Linux has no console window of
   a Windows kind, so it answers none (NULL), as Windows does for a process without a console. */
void *GetConsoleWindow(void) { return 0; }
