namespace bambino.common.app
{
    /// <summary>
    /// Receives the contact that the phone's chooser returned.
    /// </summary>
    public interface IContactPickerCallback
    {
        void onContactPicked(Contact contact);
    }
}
