/*
 * Four dispatch delegate shapes: with or without an object argument, returning nothing or an
 * object.
 */
namespace Frankfort.Threading
{
	public delegate void ThreadDispatchDelegate();
	
	public delegate void ThreadDispatchDelegateArg(object arg);
	
	public delegate object ThreadDispatchDelegateReturn();
	
	public delegate object ThreadDispatchDelegateArgReturn(object arg);
}
