using System;
using System.Diagnostics;
using System.Threading;

namespace Evaluation.Memory
{
    /// <summary>
    /// Runs a process and measures it: its memory, sampled while it runs, and its run time,
    /// taken with a high-resolution Stopwatch.
    /// </summary>
    public class HiPerfMemory
    {
        public void ProcessInfo(string process, string arguments)
        {
            // Each peak is the largest value over all samples. For working set and virtual memory
            // both the current and the OS-kept peak are used; private memory has only its current
            // value.
            long peakWorkingSet = 0, peakVirtual = 0, peakPrivate = 0;
            ProcessStartInfo info = new ProcessStartInfo(process, arguments);
            info.UseShellExecute = false;

            // Started before Process.Start, so the run time includes launching the process.
            Stopwatch stopwatch = Stopwatch.StartNew();
            using (Process proc = Process.Start(info))
            {
                // One sample every 10 ms until WaitForExit reports the exit, so the stop can lag
                // the real exit by up to about one interval.
                do
                {
                    try
                    {
                        // Process caches its figures after the first read; without Refresh every
                        // sample would repeat it.
                        proc.Refresh();
                        peakWorkingSet = Math.Max(peakWorkingSet, Math.Max(proc.PeakWorkingSet64, proc.WorkingSet64));
                        peakVirtual = Math.Max(peakVirtual, Math.Max(proc.PeakVirtualMemorySize64, proc.VirtualMemorySize64));
                        peakPrivate = Math.Max(peakPrivate, proc.PrivateMemorySize64);
                    }
                    catch (InvalidOperationException)
                    {
                        // The process ended between two samples.
                    }
                } while (!proc.WaitForExit(10));
                stopwatch.Stop();
            }

            Console.WriteLine("Process: " + process + " " + arguments);
            Console.WriteLine("Peak working set: " + peakWorkingSet + " bytes");
            Console.WriteLine("Peak virtual memory: " + peakVirtual + " bytes");
            Console.WriteLine("Peak private memory: " + peakPrivate + " bytes");
            Console.WriteLine("Run time: " + stopwatch.Elapsed.TotalMilliseconds + " ms (Stopwatch frequency " + Stopwatch.Frequency + " Hz, high resolution: " + Stopwatch.IsHighResolution + ")");
        }
    }
}
