/* Stand-in for the native licence-server library that DorleVo (001) calls through P/Invoke.
 * The licence server cannot be had here, so this library always refuses: Connect fails with
 * an error text naming the address it was given, and GetLicense grants no VMs. */
#include <stdio.h>

static char error_text[512] = "";

int Connect(const char *ip, const char *user, const char *pass)
{
    (void)pass;
    snprintf(error_text, sizeof error_text,
             "The licence server refused the connection to %s for user %s.",
             ip ? ip : "(no address)", user ? user : "(no user)");
    return 1;
}

const char *GetErrorText(void)
{
    return error_text;
}

int GetLicense(int usedVMs, long long hdwrKey)
{
    (void)usedVMs;
    (void)hdwrKey;
    return 0;
}
