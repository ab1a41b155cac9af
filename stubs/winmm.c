/* Stand-in for Windows' winmm.dll, built as libwinmm.so beside TORBEVIK.exe, where Mono finds it
   for DllImport("winmm.dll"). There is no sound device here: it keeps the wave-out volume
   (left channel in the low word, right in the high word) as the device would. */
static unsigned int volume = 0xFFFFFFFF;

int waveOutSetVolume(void *hwo, unsigned int dwVolume)
{
    volume = dwVolume;
    return 0;
}

int waveOutGetVolume(void *hwo, unsigned int *pdwVolume)
{
    *pdwVolume = volume;
    return 0;
}
