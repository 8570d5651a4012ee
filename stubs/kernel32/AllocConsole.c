/* Stand-in for kernel32.dll's AllocConsole, a Windows API that RunCompiler calls after a
   command-line compile. Under Mono the console is already there: report success. */
unsigned int AllocConsole(void) { return 1; }
