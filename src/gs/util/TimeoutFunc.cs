/*
 * Declares a delegate type with no parameters and no return value.
 */
namespace gs.util
{
    public delegate void TimeoutFunc();
}
