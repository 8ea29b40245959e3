/* Stand-in for kernel32's OOBEComplete, which 016_GarneVelCoreAddin's OOBETimeCountAgent calls to learn
   whether Windows setup (the out-of-box experience) has finished. Mono has no kernel32; the part's
   GarneVelCoreAddin.dll.config hands this one entry to this library. It plays a machine whose setup
   has finished: the call succeeds and answers complete. */
int OOBEComplete(int *isOobeComplete)
{
    *isOobeComplete = 1;
    return 1;
}
