namespace Common.UI.Containers
{
    /// <summary>
    /// A bag of the player's: the dialog that shows it. Dragging that dialog to the front also
    /// moves the bag to the end of the player's list (Dialog.headerMouseDown).
    /// </summary>
    public class Backpack
    {
        /// <summary>The ID of the dialog that shows the bag.</summary>
        public int DialogID { get; set; }
    }
}
