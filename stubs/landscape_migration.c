/* Stand-in for the front end's landscape_migration.dll: an ELF shared object under the
 * Windows file name. The check returns TRUE when LANDSCAPE_MIGRATION_CHECK_RESULT is 1. */
#include <stdlib.h>
#include <string.h>

int Execute_Landscape_Migration_Check(void)
{
    const char *result = getenv("LANDSCAPE_MIGRATION_CHECK_RESULT");
    return result != NULL && strcmp(result, "1") == 0;
}
