namespace CytaVan.Common.Domain.Observer
{
    /// <summary>
    /// Told by an Observable it was added to whenever that object notifies a change.
    /// </summary>
    public interface IObserver
    {
        void OnObjectChanged(object observable);
    }
}
