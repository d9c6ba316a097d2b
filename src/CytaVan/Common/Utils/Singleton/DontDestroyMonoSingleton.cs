namespace CytaVan.Common.Utils.Singleton
{
    /// <summary>
    /// A MonoSingleton that lives for the whole app: its object is kept across scene loads, so a
    /// scene loaded later finds the same instance.
    /// </summary>
    public abstract class DontDestroyMonoSingleton<T> : MonoSingleton<T> where T : UnityEngine.MonoBehaviour
    {
        internal override void Keep()
        {
            // Only a root object can be kept; a child goes with its root, as in Unity.
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
