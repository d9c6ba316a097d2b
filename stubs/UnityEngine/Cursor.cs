// Stand-in for UnityEngine.Cursor and CursorLockMode: the lock state and visibility the code sets;
// there is no pointer to lock.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        static Cursor()
        {
            StandIn.Engine.ResetHook += () =>
            {
                lockState = CursorLockMode.None;
                visible = true;
            };
        }

        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
