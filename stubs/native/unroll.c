/* Stand-in for the native unroll library that the plug-in imports (nativeUnrollRh.dll). */
#include <stdint.h>
#include <stdio.h>
#include "interop.h"

void UnrollerPrint(const uint16_t *str)
{
    if (!str)
        return;
    for (; *str; str++)
        putchar(*str < 128 ? *str : '?');
    putchar('\n');
    fflush(stdout);
}
