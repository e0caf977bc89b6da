namespace RentaRex.MainMenu
{
    /// <summary>
    /// A screen offered in the main menu, placed by MainId and SubId.
    /// </summary>
    public interface IMenuItemService
    {
        int MainId { get; }

        int SubId { get; }

        string DisplayName { get; }

        void Initialize();
    }
}
