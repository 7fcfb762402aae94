namespace Jalbelio.CollectibleItems
{
    public abstract partial class CollectibleItemStorage<T>
    {
        /// <summary>
        /// A new item of the storage's own type, for an id that is not stored yet.
        /// </summary>
        protected abstract T GetBlankItem(string itemId);
    }
}
