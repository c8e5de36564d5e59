/*
 * Stand-in for the Windows multimedia timer calls DynamixelController makes
 * (timeBeginPeriod / timeEndPeriod). Linux timers need no resolution request, so both answer
 * TIMERR_NOERROR (0). Built by the project file into the output folder as libwinmm.so.
 */
unsigned int timeBeginPeriod(unsigned int period) { (void)period; return 0; }
unsigned int timeEndPeriod(unsigned int period) { (void)period; return 0; }
