// Stand-in for the maker's device library and the gateway, which can't be had here.
// TaskEx is Microsoft.Bcl.Async's, which is not served; this one hands on to Task.Delay.
namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task Delay(int millisecondsDelay)
        {
            return Task.Delay(millisecondsDelay);
        }
    }
}
