using System.Runtime.InteropServices;

/// <summary>
/// Wraps the Windows high-resolution counter; times are in counter ticks, converted to seconds with
/// the counter frequency.
/// </summary>
public class QPTimer {
	//DllImport to query Win32 API
	[DllImport("Kernel32.dll")]
	private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);
	
	[DllImport("Kernel32.dll")]
	private static extern bool QueryPerformanceFrequency(out long lpFrequency);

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
		// Despite its name this holds elapsed seconds since Start: ticks passed divided by ticks
		// per second.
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
