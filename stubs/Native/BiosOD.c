/* Native stand-in for BiosOD.dll (012): the BIOS panel overdrive switch of a machine that has
 * one; Set keeps the state that Get answers. Windows BOOLs are ints here. */
static int od;
int Init(void) { return 1; }
int Uninit(void) { return 1; }
int GetODStatus(int *isOpen) { *isOpen = od; return 1; }
int SetODStatus(int isOpen) { od = !!isOpen; return 1; }
