/*
 * Base for DirectInput device wrappers: construction stores the window, has the subclass create
 * _device, then tries to acquire it; Dispose releases _device once.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;

/// <summary>
/// Summary description for DIDevice.
/// </summary>
public abstract class DIDevice : IDisposable
{
	protected Device _device = null;

	protected Form _window = null;

	protected bool _disposed = false;
	
	
	public DIDevice(Form window) 
	{
		_window = window;

		// The subclass override runs before the subclass's own constructor body, so it sees only
		// fields that have initializers.
		_createDevice();
	
		_acquireDevice();
	}



	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected void Dispose(bool disposing)
	{
		if(_disposed)
			return;

		if(disposing)
		{
			_device.Dispose();
		}
		_disposed = true;
	}
	
	~DIDevice()
	{
		Dispose(false);
	}



	protected abstract void _createDevice();

	protected virtual void _acquireDevice() 
	{
		try
		{
			_device.Acquire();
		}
		catch
		{
			//un-acquired, but we really don't care right now.
		}
	}

	public abstract void Update();



	public Device Device
	{
		get { return _device; }
	}
	
	public Form Window
	{
		get { return _window; }
	}
}
