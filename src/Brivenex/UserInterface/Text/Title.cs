using Brivenex.Data;

namespace Brivenex.UserInterface.Text
{
    /// <summary>
    /// A label whose text is the localized string of Key.
    /// </summary>
    public class Title : Text
    {
        public int Key;

        public void Localize()
        {
            SetText(DataManager.GetText(Key));
        }
    }
}
