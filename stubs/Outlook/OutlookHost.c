/* Stand-in for the Outlook host program: a native process named Outlook(.exe) that runs until it is
   ended, so that callers looking for a running OUTLOOK process find one. The object model itself is
   the stand-in assembly beside it, which keeps the items in the store folder. */
#include <stdio.h>
#include <unistd.h>

int main(void)
{
    fclose(stdin);
    fclose(stdout);
    fclose(stderr);
    for (;;)
        pause();
    return 0;
}
