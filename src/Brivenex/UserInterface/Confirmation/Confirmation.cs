/*
 * Confirmation dialog whose confirm and cancel actions raise static events shared by every
 * instance, then return the interface state, unregister the dialog and destroy its game object.
 */
namespace Brivenex.UserInterface.Confirmation
{
	public class Confirmation : Interface 
	{
	    public delegate void ConfirmationInterfaceEvent();
        public static event ConfirmationInterfaceEvent OnConfirm;
        public static event ConfirmationInterfaceEvent OnCancel;

        public void DoConfirm()
        {
            // Handlers run before Close tears the dialog down.
            if (OnConfirm != null) OnConfirm();
            Close();
        }

        public void DoCancel()
        {
            if (OnCancel != null) OnCancel();
            Close();
        }

        void Close()
        {
            UserInterface.Instance.ReturnState();
            UserInterface.Instance.RemoveInterface(this);
            Destroy(gameObject);
        }

	}
}
