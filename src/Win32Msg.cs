/*
 * Holds the ShowWindow command value for showing without activating.
 */
namespace TorroLix
{
    class Win32Msg
    {
        public const int SW_SHOWNOACTIVATE = 4;
    }
}
