// Stand-in for the Ernzo DSP library's FFT, used by the peak meter: a radix-2 fast Fourier
// transform and the squared magnitude (norm) of its bins.
using System;

namespace Ernzo.DSP
{
    public static class FFT
    {
        public static uint NextPowerOfTwo(uint n)
        {
            uint p = 1;
            while (p < n) { p <<= 1; }
            return p;
        }

        // numSamples must be a power of two; imagIn may be null for real input.
        public static void Compute(uint numSamples, double[] realIn, double[] imagIn, double[] realOut, double[] imagOut, bool inverse)
        {
            int n = (int)numSamples;
            int bits = 0;
            while ((1 << bits) < n) { bits++; }
            for (int i = 0; i < n; i++)
            {
                int j = 0;
                for (int b = 0; b < bits; b++) { j |= ((i >> b) & 1) << (bits - 1 - b); }
                realOut[j] = realIn[i];
                imagOut[j] = imagIn == null ? 0 : imagIn[i];
            }
            double sign = inverse ? 1 : -1;
            for (int size = 2; size <= n; size <<= 1)
            {
                double angle = sign * 2 * Math.PI / size;
                for (int start = 0; start < n; start += size)
                {
                    for (int k = 0; k < size / 2; k++)
                    {
                        double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
                        int a = start + k, b = a + size / 2;
                        double tr = wr * realOut[b] - wi * imagOut[b];
                        double ti = wr * imagOut[b] + wi * realOut[b];
                        realOut[b] = realOut[a] - tr; imagOut[b] = imagOut[a] - ti;
                        realOut[a] += tr; imagOut[a] += ti;
                    }
                }
            }
            if (inverse)
            {
                for (int i = 0; i < n; i++) { realOut[i] /= n; imagOut[i] /= n; }
            }
        }

        // The squared magnitude of each of the first numSamples bins.
        public static void Norm(uint numSamples, double[] realIn, double[] imagIn, double[] amplOut)
        {
            for (int i = 0; i < numSamples; i++) { amplOut[i] = realIn[i] * realIn[i] + imagIn[i] * imagIn[i]; }
        }
    }
}
