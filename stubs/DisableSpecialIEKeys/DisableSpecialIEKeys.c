/* Stand-in for the DisableSpecialIEKeys key helper that Internet Explorer Lockdown starts with
 * the lockdown (outside program): it stays running until it is ended, which
 * DisableIELockdown does by its process name. Native, so the process carries that name. */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
