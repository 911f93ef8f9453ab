/* Stand-in for the Gemini editor, not the real one: built with cc into a file named Gemini.exe,
   native so that the updater finds it running as "Gemini". Prints its version, stays open a
   short while, then ends. Build: cc -DVERSION='"2.0"' -o Gemini.exe stubs/Gemini.c */
#include <stdio.h>
#include <unistd.h>

int main(void)
{
    printf("Gemini %s is running.\n", VERSION);
    fflush(stdout);
    sleep(30);
    return 0;
}
