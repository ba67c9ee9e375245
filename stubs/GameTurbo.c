/* Stand-in for the utility: a native program, so that its process is named GameTurbo as the
   plugin looks it up. It prints each argument it was started with on a line of its own and runs
   until it is stopped. Built by stubs/install. */
#include <stdio.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    for (int i = 1; i < argc; i++)
        printf("%s\n", argv[i]);
    fflush(stdout);
    for (;;)
        pause();
}
