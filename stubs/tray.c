/*
 * tray.c - stand-in for the Ixtelin system tray programs (IxtelinNagaSysTray.exe,
 * IxtelinMambaSysTray.exe) for running the Ixtelin Device Updater under Mono on Linux.
 * It only stays alive until it is killed, so that Common.KnockOutSysTray can find and stop it
 * (Process.GetProcessesByName) and Common.ReviveSysTray can start it again (Process.Start).
 */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
