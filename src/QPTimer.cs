/*
 * Measures elapsed time between a start counter value and a later reading, using Stopwatch
 * timestamps. The caller passes a start value to Start, usually read from Counter. Record then
 * reads the counter again and stores both that reading and the elapsed seconds.
 */
using System.Runtime.InteropServices;

public class QPTimer {
	// The high-resolution counter, read through Stopwatch (which uses the Win32 counter on Windows
	// and works under Mono too).
	private static bool QueryPerformanceCounter(out long lpPerformanceCount) {
		lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp();
		return true;
	}
	
	private static bool QueryPerformanceFrequency(out long lpFrequency) {
		lpFrequency = System.Diagnostics.Stopwatch.Frequency;
		return true;
	}

	private long _startTime = 0;
	private long _recordTime = 0;
	private float _ticksPerSecond = 0f;

	public QPTimer() {}

	public static long Frequency {
		get{
			long frequency = 0;
			QueryPerformanceFrequency(out frequency);
			return frequency;
		}
	}

	public static long Counter {
		get{
			long counter = 0;
			QueryPerformanceCounter(out counter);
			return counter;
		}
	}

	public void Record() {
		_recordTime = Counter;
		// Elapsed ticks divided by ticks per second gives seconds; e.g. start 5,000,000, record
		// 25,000,000 and Frequency 10,000,000 give 2.0.
		_ticksPerSecond = (float)(_recordTime - _startTime) / (float)Frequency;
	}

	public void Start(long ticks) {
		_startTime = ticks;
	}

	public float TicksPerSecond {
		get{ return _ticksPerSecond;}
	}

	public long StartTime {
		get { return _startTime;}
	}

	public long RecordTime {
		get { return _recordTime;}
	}

}
