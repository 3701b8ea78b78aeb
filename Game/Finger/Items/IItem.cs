namespace Finger.Items
{
    /// <summary>
    /// One inventory entry. SerializedType holds the concrete class's full name so ItemConverter
    /// can rebuild the entry when a profile is loaded.
    /// </summary>
    public interface IItem
    {
        string SerializedType { get; set; }
        string Id { get; set; }
        int Amount { get; set; }

        /// <summary>
        /// Called when the entry joins an inventory, and for every entry when a profile is loaded.
        /// </summary>
        void OnAwake();

        /// <summary>
        /// Called when the entry leaves its inventory.
        /// </summary>
        void OnDestroy();
    }
}
